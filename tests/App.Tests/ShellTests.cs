/*
 * Tests startup and shell behaviour that runs without WPF. FileLog must collect every message from
 * several logs, and the command-line usage text is produced in a separate AppDomain through an
 * emitted entry assembly. The remaining tests build the shell over the container's exports with
 * ComposeShell. They check its menus and toolbars, that busy editing disables New, Open and Save,
 * and that New resets the applications and every workspace. Workspace is a test workspace that
 * counts its Reset calls.
 */
using System;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using Caliburn.Micro;
using SignalStudio;
using SignalStudio.Framework.MainMenu;
using SignalStudio.Framework.MainMenu.Models;
using SignalStudio.Framework.Shell;
using SignalStudio.Framework.ToolBars;
using SignalStudio.Framework.ToolBars.Models;
using SignalStudio.Framework.UpperInfo;
using Xunit;

namespace App.Tests
{
    /// <summary>
    /// The start and the shell, as far as they run without WPF: the log file, the usage text, and
    /// the shell's menu, toolbar and File New over the program's own exports.
    /// </summary>
    public class ShellTests
    {
        /// <summary>
        /// The shell over the program's exports, with the given workspaces first. MEF under Mono
        /// cannot read ShellViewModel itself (its drag and drop methods name WPF types), so its
        /// importing constructor is handed the exports as MEF would.
        /// </summary>
        private static ShellViewModel ComposeShell(CompositionContainer container, params IWorkspace[] workspaces)
        {
            // The given workspaces come before the container's own.
            return new ShellViewModel(
                workspaces.Concat(container.GetExportedValues<IWorkspace>()),
                container.GetExportedValue<IApplicationProvider>(),
                container.GetExportedValue<IMenu>(),
                container.GetExportedValue<IToolBars>(),
                container.GetExportedValue<IUpperInfo>());
        }

        /// <summary>
        /// A workspace without content, shown first, that counts its resets.
        /// </summary>
        private class Workspace : IWorkspace
        {
            public string DisplayName { get; set; } = "Counting";
            public bool IsDefault => true;
            public int Sequence => 0;
            public IScreen Content => null;
            public ApplicationBase Application { get; set; }
            public int Resets { get; private set; }
            public void Reset() => Resets++;
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void LogFileGetsEveryMessageOfEachApplicationsLog(bool append)
        {
            // As /logfile path [append] sets it up: one file log registered with each application's log.
            var fileName = Path.GetTempFileName();
            // A line from an earlier run shows whether the log appended to the file or replaced
            // it.
            File.WriteAllText(fileName, "earlier run" + Environment.NewLine);
            var fileLog = new FileLog { FileName = fileName, AppendingEnabled = append };
            var first = new Log();
            var second = new Log();
            // One FileLog is registered with two logs, and both must write their lines to the same
            // file.
            first.Register(fileLog);
            second.Register(fileLog);

            first.Info("capture {0} done", 1);
            // With no arguments, "{file}" is written literally and is not treated as a format
            // item.
            second.Warning("no {file}");
            first.Error(new InvalidOperationException("lost"));

            var lines = File.ReadAllLines(fileName);
            File.Delete(fileName);
            Assert.Equal(append, lines.Contains("earlier run"));
            // Each line starts with a timestamp of fixed width, which is cut off by length (20
            // characters) before comparing.
            Assert.Equal(new[] { "Info: capture 1 done", "Warning: no {file}", "Error: lost" },
                lines.Where(x => x != "earlier run").Select(x => x.Substring("yyyy-MM-dd HH:mm:ss ".Length)));
        }

        [Fact]
        public void UsageNamesEverySwitch()
        {
            // GetDescriptions names the entry assembly, which a test host lacks: a small program
            // that prints nothing but hands back the usage is run in a domain of its own.
            var binDir = Path.GetDirectoryName(typeof(CommandLine).Assembly.Location);
            var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
            // The emitted Main runs AppDomain.CurrentDomain.SetData("usage",
            // CommandLine.GetDescriptions()), which hands the text back to this domain.
            var builder = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("Usage"), AssemblyBuilderAccess.Save, dir);
            var type = builder.DefineDynamicModule("Usage", "Usage.exe").DefineType("Usage", TypeAttributes.Public | TypeAttributes.Abstract | TypeAttributes.Sealed);
            var main = type.DefineMethod("Main", MethodAttributes.Public | MethodAttributes.Static, typeof(void), Type.EmptyTypes);
            var il = main.GetILGenerator();
            il.Emit(OpCodes.Call, typeof(AppDomain).GetProperty("CurrentDomain").GetGetMethod());
            il.Emit(OpCodes.Ldstr, "usage");
            il.Emit(OpCodes.Call, typeof(CommandLine).GetMethod("GetDescriptions"));
            il.Emit(OpCodes.Callvirt, typeof(AppDomain).GetMethod("SetData", new[] { typeof(string), typeof(object) }));
            il.Emit(OpCodes.Ret);
            type.CreateType();
            builder.SetEntryPoint(main);
            builder.Save("Usage.exe");

            // ApplicationBase is set to the test's bin directory, so the new domain can resolve
            // CommandLine's assembly.
            var domain = AppDomain.CreateDomain("Usage", null, new AppDomainSetup { ApplicationBase = binDir });
            string usage;
            try
            {
                domain.ExecuteAssembly(Path.Combine(dir, "Usage.exe"));
                usage = (string)domain.GetData("usage");
            }
            finally
            {
                // The domain is unloaded before the directory is deleted, because the domain has
                // loaded Usage.exe from it.
                AppDomain.Unload(domain);
                Directory.Delete(dir, true);
            }

            // The build date is the build's own time, as a non-deterministic build stamps it.
            var buildDate = new BuildDate(typeof(CommandLine).Assembly.Location);
            // The build date must lie between one day before the assembly file was written and
            // now.
            Assert.InRange(buildDate.Value, File.GetLastWriteTimeUtc(typeof(CommandLine).Assembly.Location).AddDays(-1), DateTime.UtcNow);
            Assert.Contains(" - " + buildDate.MonthAndYear, usage);

            var lines = usage.Split(new[] { Environment.NewLine }, StringSplitOptions.None);
            // The usage line names the entry assembly, here Usage.exe.
            Assert.Contains("Usage: Usage.exe /help /startserver /id /load /logfile /dump", lines);
            var switches = new[] { "/help", "Get help", "/startserver", "Start server", "/id", "ID", "/load", "Load", "/logfile", "LogFile", "/dump", "Dump" };
            // The twelve lines from "/help" on are the six switches, each followed by its
            // description.
            Assert.Equal(switches, lines.SkipWhile(x => x != "/help").Take(12).Select(x => x.Trim()));
        }

        [Fact]
        public void ShellFillsTheMenuAndPutsTheFileToolBarFirst()
        {
            var container = ApplicationTests.Container();
            var shell = ComposeShell(container);

            var menu = shell.MainMenu;
            Assert.Same(container.GetExportedValue<IMenu>(), menu);
            Func<string, string[]> children = name => menu.First(x => x.Name == name).Children.Select(x => x.Name).ToArray();
            Assert.Equal(new[] { "New", "Open Settings File", "Save Settings File", "Exit" }, children("File"));
            var help = children("Help");
            // Null names are separators. The entry at index 7 is checked only by its ending.
            Assert.Equal(new[] { "Contents", "Search", null, "API Reference", null, "Software License Terms", null, help[7], null, "About" }, help);
            Assert.EndsWith(" Website", help[7]);
            Assert.Equal(new[] { "Start MATLAB", "Calibration" }, children("Tools"));

            var workspaces = container.GetExportedValues<IWorkspace>().Select(x => x.DisplayName);
            var system = (MenuItem)menu.First(x => x.Name == "System");
            Assert.Equal(workspaces, children("System"));
            Assert.All(system.Children.Cast<MenuItem>(), x => Assert.True(x.IsCheckable));
            // The System menu is active only when there is more than one workspace.
            Assert.Equal(workspaces.Count() > 1, system.IsActive);

            var fileToolBar = shell.ToolBars.Items.First().Cast<ToolBarItem>().ToList();
            Assert.Equal(new[] { "New", "Open", "Save" }, fileToolBar.Select(x => x.Name));
            Assert.Equal(new[] { "New", "Open Settings File", "Save Settings File" }, fileToolBar.Select(x => x.ToolTip));
        }

        [Fact]
        public void StartChecksTheCurrentWorkspaceAndBusyDisablesNewOpenAndSave()
        {
            var home = new Workspace();
            var shell = ComposeShell(ApplicationTests.Container(), home);
            home.Application = shell.ApplicationManager.SelectedApplication;
            // The names of disabled menu items come first, then the names of disabled toolbar
            // items.
            Func<string[]> disabled = () => shell.MainMenu.All.OfType<StandardMenuItem>().Where(x => !x.IsEnabled).Select(x => x.Name)
                .Concat(shell.ToolBars.All.OfType<StandardToolBarItem>().Where(x => !x.IsEnabled).Select(x => x.Name)).ToArray();

            shell.Start();
            // Start checks the menu item of the current workspace, which is the counting workspace
            // passed first.
            Assert.True(shell.MainMenu.All.Single(x => x.Name == "Counting").IsChecked);

            // While an edit is open on a model, the shell is Running and New, Open and Save are
            // disabled in both the menu and the toolbar. Disposing the edit enables them again.
            using (home.Application.PlaybackManager.SelectedItem.BeginEdit())
            {
                Assert.Equal(new[] { "New", "Open Settings File", "Save Settings File", "New", "Open", "Save" }, disabled());
                Assert.Equal(ApplicationState.Running, shell.ApplicationState);
            }

            Assert.Empty(disabled());
        }

        [Fact]
        public void NewResetsTheApplicationsAndEveryWorkspace()
        {
            var home = new Workspace();
            var shell = ComposeShell(ApplicationTests.Container(), home);
            var application = shell.ApplicationManager.SelectedApplication;
            var playback = (PlaybackModel)application.PlaybackManager.SelectedItem;
            playback.Frequency = 2.5e9;
            application.EnvelopePlaybackManager.Select("Signal Generator");

            // New puts the frequency back to 1e9 and the envelope chooser back to its default, and
            // resets the counting workspace once.
            shell.New();

            Assert.Equal(1e9, playback.Frequency);
            Assert.Equal("Arbitrary Waveform Generator", application.EnvelopePlaybackManager.SelectedItem.DisplayName);
            Assert.Equal(1, home.Resets);
        }
    }
}
