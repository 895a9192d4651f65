/*
 * A main window view model that assembles the File, System, Tools and Help menus and the file
 * toolbar, then steers which workspace screen is shown. The menu items, toolbar buttons and
 * drag-and-drop handlers all end in the same few actions: New, Open, Save, About and workspace
 * navigation, each acting on the shared ApplicationManager. Start runs once during initialization;
 * it selects the first workspace and hooks the busy and selection events that keep menu enabling
 * and check marks in step. On shutdown, a started Matlab service's working directory is saved into
 * every application's local settings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Caliburn.Micro;
using Microsoft.Win32;
using SignalStudio.Framework.MainMenu;
using SignalStudio.Framework.MainMenu.Models;
using SignalStudio.Framework.ToolBars;
using SignalStudio.Framework.ToolBars.Models;
using System.Windows;
using SignalStudio.Framework.UpperInfo;
using MC = System.ComponentModel.Composition;
using SignalStudio.Help;

using MenuItem = SignalStudio.Framework.MainMenu.Models.MenuItem;

namespace SignalStudio.Framework.Shell
{
	[MC.Export(typeof (IShell))]
	public class ShellViewModel : Conductor<IScreen>, IShell
	{
		#region Public Properties
		#region MenuBar
		
		public IMenu MainMenu { get; set; }
		
		#endregion
		
		public IToolBars ToolBars { get; set; }
		
		public IUpperInfo UpperInfo { get; set; }
		
		public ApplicationManager ApplicationManager { get; private set; }
		
		/// <summary>
		/// Reports Stopped whenever there is no manager or no selected application, so bindings
		/// never see a null.
		/// </summary>
		public ApplicationState ApplicationState
		{
			get
			{
				if (ApplicationManager == null || ApplicationManager.SelectedApplication == null)
				{
					return ApplicationState.Stopped;
				}
				
				return ApplicationManager.SelectedApplication.ApplicationState;
			}
		}
		
		#endregion
		
		private readonly IEnumerable<IWorkspace> _workspaces;
		
		[MC.ImportingConstructor]
		public ShellViewModel(
		                      [MC.ImportMany] IEnumerable<IWorkspace> workspaces, 
		                      IApplicationProvider appProvider,
		                      IMenu mainMenu,
		                      IToolBars toolBars,
		                      IUpperInfo upperInfo
		                     )
		{
			_workspaces = workspaces;
			// Only the manager is kept from the provider; everything else reads applications
			// through it.
			ApplicationManager = appProvider.ApplicationManager;
			
			MainMenu = mainMenu;
			ToolBars = toolBars;
			UpperInfo = upperInfo;
			
			// First throws InvalidOperationException if the injected menu lacks a "File" entry;
			// the same holds for "System", "Tools" and "Help" below, so those top-level menus must
			// exist before this constructor runs.
			mainMenu.All.First(x => x.Name == "File")
				.Add(
				     
				     // New
				     new MenuItem("New").WithSync(New).WithIcon("/Resources/Images/New16.png"),
				     
				     // Open
				     new MenuItem("Open Settings File").WithSync(Open).WithIcon("/Resources/Images/Open16.png"),
				     
				     // Save
				     new MenuItem("Save Settings File").WithSync(Save).WithIcon("/Resources/Images/Save16.png"),
				     
				     // Exit
				     new MenuItem("Exit").WithSync(Exit).WithIcon("/Resources/Images/Exit16.png")
				     
				    );
			
			var systemMenuItem = mainMenu.All.First(x => x.Name == "System") as MenuItem;
			
			// One checkable entry per imported workspace, labelled by its DisplayName;
			// UpdateMenuItems later matches check marks by that same text.
			systemMenuItem.Add(
			                   workspaces.Select(
			                                     x => new MenuItem(x.DisplayName) {IsCheckable = true}.WithSync(() => NavigateToWorkspace(x))
			                                    ).ToArray()
			                  );
			
			// Set the active state of the System menu
			systemMenuItem.IsActive = systemMenuItem.Children.Count > 1;
			
			var toolsMenuItem = mainMenu.All.First(x => x.Name == "Tools") as MenuItem;
			
			// Tools stays active while at least one child is visible; the Cast throws if any child
			// is not a StandardMenuItem.
			toolsMenuItem.SubItemChanged += (sender, e) =>
			{
				toolsMenuItem.IsActive = toolsMenuItem.Children.Cast<StandardMenuItem>().Any(x => x.Visibility == Visibility.Visible);
			};
			
			// Help file paths are resolved at click time through FindFile, so they follow
			// whichever application is selected then.
			mainMenu.All.First(x => x.Name == "Help").Add(
			                                              // Contents...
			                                              new MenuItem("Contents").WithSync(() => System.Windows.Forms.Help.ShowHelp(null, FindFile(HelpFile))),
			                                              
			                                              // Search...
			                                              new MenuItem("Search").WithSync(() => System.Windows.Forms.Help.ShowHelp(null, FindFile(HelpFile), System.Windows.Forms.HelpNavigator.Find, "")),
			                                              new MenuItemSeparator(),
			                                              
			                                              // API Reference
			                                              new MenuItem("API Reference").WithSync(() => NullChecks.Do(NullChecks.If(FindFile(ApiHelpFile), fileName => fileName.Length > 0), fileName => System.Windows.Forms.Help.ShowHelp(null, fileName))),
			                                              new MenuItemSeparator(),
			                                              
			                                              // Software License Terms...
			                                              new MenuItem("Software License Terms").WithSync(() => new SoftwareLicenseView { Owner = GetView() as Window, WindowStartupLocation = WindowStartupLocation.CenterOwner }.SetText(FindFile("License.rtf")).ShowDialog()),
			                                              new MenuItemSeparator(),
			                                              
			                                              // Signal Studio Website
			                                              new MenuItem("Signal Studio Website").WithSync(() => Process.Start(SignalStudioWebLink)),
			                                              new MenuItemSeparator(),
			                                              
			                                              // About
			                                              new MenuItem("About").WithSync(About)
			                                             );
			
			// Index 0 places the file buttons ahead of any toolbar already registered.
			toolBars.Items.Insert(
			                      0,
			                      new ToolBarModel
			                      {
			                      	// New
			                      	new ToolBarItem("New").WithSync(New).WithIcon("/Resources/Images/New16.png").WithToolTip("New"),
			                      	
			                      	// Open
			                      	new ToolBarItem("Open").WithSync(Open).WithIcon("/Resources/Images/Open16.png").WithToolTip("Open Settings File"),
			                      	
			                      	// Save
			                      	new ToolBarItem("Save").WithSync(Save).WithIcon("/Resources/Images/Save16.png").WithToolTip("Save Settings File")
			                      }
			                     );
		}
		
		string ModelNumber
		{
			// Falls back to a built-in model number when the ModelNumber app setting is missing.
			get { return ConfigurationManager.AppSettings["ModelNumber"] ?? "N7614B"; }
		}
		
		string HelpFile
		{
			// TrimEnd drops any run of trailing A to D letters, so a model number such as "M100BA"
			// gives "M100.chm".
			get { return ModelNumber.TrimEnd('A', 'B', 'C', 'D') + ".chm"; }
		}
		
		string ApiHelpFile
		{
			// Same trimming as HelpFile with an API suffix: "M100BA" gives "M100API.chm".
			get { return ModelNumber.TrimEnd('A', 'B', 'C', 'D') + "API.chm"; }
		}
		
		string SignalStudioWebLink
		{
			get { return "http://www.keysight.example/find/signalstudio"; }
		}
		
		/// <summary>
		/// Search order is the selected application's working directory, then the executable's
		/// directory, then the current directory (returned as a full path). If none holds the file,
		/// the bare name is returned. An empty name or no selected application gives an empty
		/// string, and an application without LocalSettings gets the name back unchanged.
		/// </summary>
		public string FindFile(string shortName)
		{
			if (string.IsNullOrEmpty(shortName) || ApplicationManager.SelectedApplication == null)
			{
				return string.Empty;
			}
			
			var localSettings = ApplicationManager.SelectedApplication.Get<LocalSettings>();
			
			if (localSettings == null)
			{
				return shortName;
			}
			
			string fileName = Path.Combine(localSettings.WorkingDirectory, shortName);
			
			if (File.Exists(fileName))
			{
				return fileName;
			}
			
			fileName = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), shortName);
			
			if (File.Exists(fileName))
			{
				return fileName;
			}
			
			fileName = Path.Combine(".", shortName);
			
			if (File.Exists(fileName))
			{
				return Path.GetFullPath(fileName);
			}
			
			return shortName;
		}
		
		/// <summary>
		/// Does nothing unless the selected application has local settings and ShowWindow.exe
		/// exists in its working directory.
		/// </summary>
		public void About()
		{
			var localSettings = NullChecks.Return(ApplicationManager.SelectedApplication, x => x.Get<LocalSettings>(), default(LocalSettings));
			
			if (localSettings == null)
			{
				return;
			}
			
			string fileName = Path.Combine(localSettings.WorkingDirectory, "ShowWindow.exe");
			
			if (!File.Exists(fileName))
			{
				return;
			}
			
			Process.Start(new ProcessStartInfo(fileName, "/about"));
			
			var v = GetView() as Window;
			
			if (v != null)
			{
				v.Activate();
				// Setting Topmost and clearing it at once raises the window to the top of the
				// z-order without leaving it pinned there.
				v.Topmost = true;
				v.Topmost = false;
				v.Focus();
			}
		}
		
		/// <summary>
		/// Each call adds the PropertyChanged handlers again, so this must run only once;
		/// OnInitializeAsync is the caller.
		/// </summary>
		public ShellViewModel Start()
		{
			// Default to navigating to the first workspace
			NavigateToWorkspace(_workspaces.FirstOrDefault(w => w.IsDefault) ?? _workspaces.FirstOrDefault());
			
			ApplicationManager.PropertyChanged += delegate(object sender, PropertyChangedEventArgs e)
			{
				if (e.PropertyName == "IsBusy")
				{
					// While the manager is busy, the File menu's New, Open and Save entries are
					// disabled, and they are re-enabled when it becomes idle.
					MainMenu.All.OfType<MenuItem>().Where(x => "New,Open Settings File,Save Settings File".Split(',').Any(name => name == x.Name)).ToList().ForEach(
					                                                                                                                                            x => x.IsEnabled = !ApplicationManager.IsBusy
					                                                                                                                                           );
					
					ToolBars.All.OfType<ToolBarItem>().Where(x => "New,Open,Save".IndexOf(x.Name) >= 0).ToList().ForEach(x => x.IsEnabled = !ApplicationManager.IsBusy);
				}
			};
			
			foreach (var applicationModel in ApplicationManager.Applications)
			{
				// Each application reports selection and state changes here, so check marks and
				// ApplicationState stay current.
				applicationModel.PropertyChanged += OnApplicationsPropertyChanged;
			}
			
			UpdateMenuItems();
			
			return this;
		}
		
		private void UpdateMenuItems()
		{
			var systemMenuItem = MainMenu.All.First(x => x.Name == "System") as MenuItem;
			
			// A workspace is current when its Application is the manager's selected one; if none
			// matches, the check marks are left as they were.
			var currentWorkspace = _workspaces.FirstOrDefault(x => x.Application == ApplicationManager.SelectedApplication);
			
			if (currentWorkspace != null)
			{
				foreach (var menuItem in systemMenuItem.Children)
				{
					// Each System child is checked only when its Name equals the current
					// workspace's DisplayName, which is the label given in the constructor.
					menuItem.IsChecked = (currentWorkspace.DisplayName == menuItem.Name);
				}
			}
			
			var toolsMenuItem = MainMenu.All.First(x => x.Name == "Tools");
		}
		
		void OnApplicationsPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "Selected")
			{
				UpdateMenuItems();
			}
			else if (e.PropertyName == "ApplicationState")
			{
				// Re-raises the shell's derived ApplicationState, since it has no setter of its
				// own to signal the change.
				NotifyOfPropertyChange(() => ApplicationState);
			}
		}
		
		protected override async Task OnInitializeAsync(System.Threading.CancellationToken cancellationToken)
		{
			await base.OnInitializeAsync(cancellationToken);
			
			// Start runs after the base initialization, so menus and navigation are wired before
			// the window is first activated.
			Start();
			DisplayName = ConfigurationManager.AppSettings["MainWindowTitleName"];
		}
		
		protected override void OnViewLoaded(object view)
		{
			base.OnViewLoaded(view);
		}
		
		protected override async Task OnActivateAsync(System.Threading.CancellationToken cancellationToken)
		{
			await base.OnActivateAsync(cancellationToken);
		}
		
		private IWorkspace GetHomeScreen()
		{
			return _workspaces.FirstOrDefault(w => w.IsDefault);
		}
		
		/// <summary>
		/// The manager resets before the workspaces, so workspaces reset against the manager's new
		/// state.
		/// </summary>
		public void New()
		{
			ApplicationManager.Reset();
			
			foreach (var workspace in _workspaces)
			{
				workspace.Reset();
			}
		}
		
		public void Open()
		{
			var dialog = new OpenFileDialog() {Filter = "Settings File|*.scp|All|*.*"};
			
			PreDialog(dialog);
			
			var result = dialog.ShowDialog();
			
			// ShowDialog returns null or false when cancelled; nothing is loaded or remembered
			// then.
			if (result != null && result.Value)
			{
				ApplicationManager.Recall(dialog.FileName);
				
				// After Recall, the workspace of whichever application is now Selected is shown.
				// If no workspace owns that application, the lookup yields null and navigation is
				// skipped.
				var selectedApp = ApplicationManager.Applications.FirstOrDefault(x => x.Selected);
				
				if (selectedApp != null)
				{
					NavigateToWorkspace(_workspaces.FirstOrDefault(x => x.Application == selectedApp));
				}
				
				PostDialog(dialog);
			}
		}
		
		/// <summary>
		/// The remembered directory is used only if it is set and still exists; otherwise the
		/// dialog keeps its default start folder.
		/// </summary>
		void PreDialog(FileDialog dialog)
		{
			var localSettings = NullChecks.Return(ApplicationManager.SelectedApplication, x => x.Get<LocalSettings>(), default(LocalSettings));
			
			if (localSettings != null &&
				!String.IsNullOrEmpty(localSettings.SettingsFileDirectory) &&
				Directory.Exists(localSettings.SettingsFileDirectory)
			   )
			{
				dialog.InitialDirectory = localSettings.SettingsFileDirectory;
			}
		}
		
		/// <summary>
		/// Remembers the folder of the chosen file in the selected application's settings and saves
		/// it, so the next dialog opens there.
		/// </summary>
		void PostDialog(FileDialog dialog)
		{
			var localSettings = NullChecks.Return(ApplicationManager.SelectedApplication, x => x.Get<LocalSettings>(), default(LocalSettings));
			string directory = Path.GetDirectoryName(dialog.FileName);
			
			if (localSettings != null && Directory.Exists(directory))
			{
				localSettings.SettingsFileDirectory = directory;
				localSettings.Save();
			}
		}
		
		public void Save()
		{
			var dialog = new SaveFileDialog() {Filter = "Settings File|*.scp|All|*.*", FileName = "Untitled.scp"};
			
			PreDialog(dialog);
			
			var result = dialog.ShowDialog();
			
			if (result != null && result.Value)
			{
				// The folder is remembered before the file is written, so it persists even if
				// ApplicationManager.Save throws.
				PostDialog(dialog);
				
				ApplicationManager.Save(dialog.FileName);
			}
		}
		
		public void Exit()
		{
			TryCloseAsync();
		}
		
		protected override async Task OnDeactivateAsync(bool close, System.Threading.CancellationToken cancellationToken)
		{
			// Before closing, the Matlab session's current directory ("pwd") is copied into every
			// application's settings. Any failure is swallowed so shutdown proceeds.
			var matlabService = ApplicationManager.Get<MatlabServiceBase>();
			
			if (matlabService != null && matlabService.Started)
			{
				try
				{
					string path = matlabService.Invoke("pwd");
					if (!string.IsNullOrEmpty(path))
					{
						foreach (var applicationModel in ApplicationManager.Applications)
						{
							var localSettings = applicationModel.Get<LocalSettings>();
							if (localSettings != null)
							{
								localSettings.MatlabStartupDiretory = path;
								localSettings.Save();
							}
						}
					}
				}
				catch (Exception)
				{
					// swallow
				}
			}
			
			await base.OnDeactivateAsync(close, cancellationToken);
		}
		
		void NavigateToWorkspace(IWorkspace workspace)
		{
			// Skips null and the already active screen, so repeated clicks cause no re-activation.
			if (workspace == null || ActiveItem == workspace.Content)
			{
				return;
			}
			
			if (workspace.Application != null)
			{
				workspace.Application.Selected = true;
			}
			
			// FromCurrentSynchronizationContext throws when there is no synchronization context,
			// so this must be called on the UI thread; activation is queued there rather than run
			// inline.
			Task.Factory.StartNew(
			                      () => ActivateItemAsync(workspace.Content),
			                      System.Threading.CancellationToken.None,
			                      TaskCreationOptions.None,
			                      TaskScheduler.FromCurrentSynchronizationContext()
			                     );
		}
		
		/// <summary>
		/// Only a single dropped file is judged; a non-.scp file gets the no-drop cursor. Busy
		/// states and multiple files leave the effects untouched.
		/// </summary>
		public void ShellDragEnter(DragEventArgs e)
		{
			if (ApplicationManager == null || ApplicationManager.IsGuiBusy || ApplicationManager.IsBusy)
			{
				return;
			}
			
			var dropedFiles = e.Data.GetData(DataFormats.FileDrop) as string[];
			
			if (dropedFiles == null || dropedFiles.Length == 0 || dropedFiles.Length > 1)
			{
				return;
			}
			
			if (!dropedFiles[0].EndsWith(".scp", StringComparison.OrdinalIgnoreCase))
			{
				e.Effects = DragDropEffects.None;
			}
		}
		
		/// <summary>
		/// Loads a single dropped .scp file through Recall; unlike Open, it does not navigate or
		/// remember the folder.
		/// </summary>
		public void ShellDrop(DragEventArgs e)
		{
			if (ApplicationManager == null || ApplicationManager.IsGuiBusy || ApplicationManager.IsBusy)
			{
				return;
			}
			
			var dropedFiles = e.Data.GetData(DataFormats.FileDrop) as string[];
			
			if (dropedFiles == null || dropedFiles.Length == 0 || dropedFiles.Length > 1)
			{
				return;
			}
			
			if (!dropedFiles[0].EndsWith(".scp", StringComparison.OrdinalIgnoreCase))
			{
				e.Effects = DragDropEffects.None;
				return;
			}
			
			ApplicationManager.Recall(dropedFiles[0]);
		}
		
		public void ShellPreviewDragEnter(DragEventArgs e)
		{
			if (ApplicationManager == null || ApplicationManager.IsGuiBusy || ApplicationManager.IsBusy)
			{
				return;
			}
			
			var dropedFiles = e.Data.GetData(DataFormats.FileDrop) as string[];
			
			if (dropedFiles == null || dropedFiles.Length == 0 || dropedFiles.Length > 1)
			{
				return;
			}
			
			// Marking .scp drags handled in the preview stage stops child controls from processing
			// them.
			if (dropedFiles[0].EndsWith(".scp", StringComparison.OrdinalIgnoreCase))
			{
				e.Handled = true;
			}
		}
		
		/// <summary>
		/// Every drag-over is marked handled, whatever is dragged.
		/// </summary>
		public void ShellPreviewDragOver(DragEventArgs e)
		{
			// To get rid of flickering, we just ignore this event
			e.Handled = true;
		}
	}
}
