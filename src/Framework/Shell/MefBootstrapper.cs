/*
 * Runs the Caliburn.Micro application on a MEF container and decides at startup whether to print
 * help, act only as a remoting server, or show the shell. During Initialize, SelectAssemblies runs
 * first and adds assemblies named in the Assemblies app setting and the /Load switch. Configure
 * then builds the catalog from the resulting AssemblySource, and GetInstance, GetAllInstances and
 * BuildUp resolve through that container. OnStartup parses the command line; the /Help,
 * /StartServer and /Id switches can make the application exit before the shell appears.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Configuration;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;

using Caliburn.Micro;

using SignalStudio;

namespace SignalStudio.Framework.Shell
{
    public class MefBootstrapper : BootstrapperBase
    {
        private CompositionContainer container;

        /// <summary>
        /// Initializes a new instance of the <see cref="MefBootstrapper"/> class.
        /// </summary>
        public MefBootstrapper()
            : base(true)
        {
            Initialize();
        }

        /// <summary>
        /// Configures the bootstrapper.
        /// </summary>
        protected override void Configure()
        {
            // Only assemblies already in AssemblySource are cataloged, so parts in assemblies
            // loaded after this point are not found.
            var catalog = new AggregateCatalog(
                AssemblySource.Instance.Select(x => new AssemblyCatalog(x))
                );

            container = new CompositionContainer(catalog);

            var batch = new CompositionBatch();

            batch.AddExportedValue<IWindowManager>(new WindowManager());
            batch.AddExportedValue<IEventAggregator>(new EventAggregator());
            // The factory defers the lookup, so each call resolves IMessageBox from the container
            // at call time rather than during composition.
            batch.AddExportedValue<Func<IMessageBox>>(() => { return container.GetExportedValue<IMessageBox>(); });
            // Exporting the container itself lets parts import it.
            batch.AddExportedValue(container);

            container.Compose(batch);
        }

        /// <summary>
        /// Resolves a single instance from the container.
        /// </summary>
        protected override object GetInstance(Type serviceType, string key)
        {
            // An empty key falls back to the type's MEF contract name. When several exports match,
            // the first one is returned.
            string contract = string.IsNullOrEmpty(key) ? AttributedModelServices.GetContractName(serviceType) : key;
            var exports = container.GetExportedValues<object>(contract);

            if (exports.Any())
                return exports.First();

            throw new Exception(string.Format("Could not locate any instances of contract {0}.", contract));
        }

        /// <summary>
        /// Resolves all instances of a service from the container.
        /// </summary>
        protected override IEnumerable<object> GetAllInstances(Type serviceType)
        {
            // Unlike GetInstance, finding no exports yields an empty sequence rather than an
            // exception.
            return container.GetExportedValues<object>(AttributedModelServices.GetContractName(serviceType));
        }

        /// <summary>
        /// Satisfies the imports of an existing instance.
        /// </summary>
        protected override void BuildUp(object instance)
        {
            container.SatisfyImportsOnce(instance);
        }

        /// <summary>
        /// Closes the application.
        /// </summary>
        protected override void OnExit(object sender, EventArgs e)
        {
            // IoC.Get resolves through GetInstance above, so this throws if no
            // IApplicationProvider is exported.
            var applicationProvider = IoC.Get<IApplicationProvider>();

            applicationProvider.ApplicationManager.Close();
            base.OnExit(sender, e);
        }

        /// <summary>
        /// Processes the command line and displays the shell.
        /// </summary>
        /// <param name="e">The <see cref="System.Windows.StartupEventArgs"/> instance containing the event data.</param>
        protected override void OnStartup(object sender, StartupEventArgs e)
        {
            // Fixes both cultures before any parsing or UI work, so number and date formatting
            // ignore the machine's regional settings.
            Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-US");
            Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("en-US");

            // e.Args excludes the executable path. SelectAssemblies already parsed
            // Environment.GetCommandLineArgs, so every switch is processed a second time here.
            SignalStudio.CommandLine.ProcessArgs(e.Args);

            if (CommandLine.HelpEnabled)
            {
                // Writes the help text to the parent console, then shuts down without showing the
                // shell.
                CommandLine.EnableConsole();
                System.Console.WriteLine(SignalStudio.CommandLine.GetDescriptions());
                CommandLine.FreeConsole();
                Application.Shutdown();
                return;
            }

            if (CommandLine.StartServerEnabled)
            {
                // With /StartServer but no /Id, the server is started and the manager is reset,
                // and startup then continues into the normal shell.
                var applicationManager = CreateWcfServer();
                applicationManager.Reset();

                if (!string.IsNullOrEmpty(CommandLine.Id))
                {
                    var created = false;
                    // With /Id, both the named mutex and the named event must already exist. If
                    // either is newly created here, the application shuts down at once.
                    var mtx = new Mutex(false, CommandLine.Id + "_Mutex", out created);
                    if (created)
                    {
                        Application.Shutdown();
                        return;
                    }
                    var eventwh = new EventWaitHandle(false, EventResetMode.ManualReset, CommandLine.Id + "_Event", out created);
                    if (created)
                    {
                        Application.Shutdown();
                        return;
                    }
                    // Setting the event signals the other holder of the handles. WaitOne then
                    // blocks until the mutex is released or abandoned, and the finally block shuts
                    // the application down in either case, so the shell is never shown on this
                    // path.
                    eventwh.Set();
                    try
                    {
                        mtx.WaitOne();
                    }
                    catch (AbandonedMutexException exc)
                    {
                        Trace.WriteLine(exc.Message);
                    }
                    finally
                    {
                        Application.Shutdown();
                    }
                    return;
                }
            }

            var applicationProvider = IoC.Get<IApplicationProvider>();

            applicationProvider.ApplicationManager.AddService(typeof(Invoke), new SynchronizationInvoke());

            if (CommandLine.LogFileEnabled)
            {
                // SubArguments[0] is the log file name, and an optional second value "Append", in
                // any casing, turns on appending; for example, /LogFile run.log Append. Because
                // ProcessArgs ran twice, the list holds [run.log, Append, run.log, Append], but
                // only the first two entries are read.
                var ai = CommandLine.GetArgumentInfo("LogFile");
                if (ai != null && ai.SubArguments.Count > 0)
                {
                    var fileLog = new FileLog();
                    fileLog.FileName = ai.SubArguments[0];
                    if (ai.SubArguments.Count > 1)
                    {
                        fileLog.AppendingEnabled = ai.SubArguments[1].Equals("Append", StringComparison.OrdinalIgnoreCase);
                    }
                    foreach (var appItem in applicationProvider.ApplicationManager.Applications)
                    {
                        var log = appItem.Get<Log>();
                        NullChecks.Do(log, x => x.Register(fileLog));
                    }
                }
            }

            DisplayRootViewFor<IShell>();

            // Writes an empty Started.txt beside the assembly only after the shell is displayed. A
            // failure to write it is silently ignored.
            var path = StaticMethods.GetAssemblyDirectory(GetType().Assembly);
            var fileName = Path.Combine(path, "Started.txt");
            try { File.WriteAllText(fileName, ""); } catch { }
        }

        internal static ApplicationManager CreateWcfServer()
        {
            var applicationProvider = IoC.Get<IApplicationProvider>();

            // When /StartServer is absent, the manager is returned without starting the remoting
            // service.
            if (CommandLine.StartServerEnabled)
            {
                // The pipe name combines the ModelNumber app setting (with a fallback when unset)
                // and the process id, so concurrent processes get distinct names. With /Id, the
                // name depends only on the id, so it is predictable from the id alone.
                string model = ConfigurationManager.AppSettings["ModelNumber"] ?? "N7614B";
                string baseAddress = string.Format("net.pipe://localhost/Keysight_{0}_{1}", model, Process.GetCurrentProcess().Id);
                if (!string.IsNullOrEmpty(CommandLine.Id))
                {
                    baseAddress = string.Format("net.pipe://localhost/Keysight_{0}", CommandLine.Id);
                }
                RemotingService.Start(applicationProvider.ApplicationManager, baseAddress);
            }

            return applicationProvider.ApplicationManager;

        }

        /// <summary>
        /// Override to tell the framework where to find assemblies to inspect for views.
        /// </summary>
        /// <returns>A list of assemblies to inspect.</returns>
        protected override IEnumerable<Assembly> SelectAssemblies()
        {
            // Runs during Initialize, before Configure and OnStartup, which is why it parses the
            // command line itself to find /Load.
            var list = base.SelectAssemblies();

            var types = new[] { 
                typeof(Instrument), 
                typeof(IApplicationProvider), 
            };

            var typeAssemblies = from x in types
                      select x.Assembly;

            // Names are comma-separated and resolved against the executable's directory, and /Load
            // is appended after a comma. For example, Assemblies "A.dll" plus /Load B.dll gives
            // "A.dll,B.dll". Because ProcessArgs joins several /Load values with a space, /Load
            // B.dll C.dll is read as one name.
            string assembliesStr = ConfigurationManager.AppSettings["Assemblies"] ?? string.Empty;
            string exeDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            
            // The first element is the executable path, which does not start with "/" and is
            // therefore ignored as a switch.
            SignalStudio.CommandLine.ProcessArgs(Environment.GetCommandLineArgs());
            if (CommandLine.LoadEnabled)
            {
                assembliesStr = assembliesStr + "," + CommandLine.Load;
            }

            var fullPathNames = new HashSet<string>();
            // Entries that are empty, missing on disk, already loaded from the same full path, or
            // that fail to load become null and are dropped. Load failures are only traced.
            var loaded = assembliesStr.Split(',')
                .Select(x1 => x1.Trim())
                .Select(x1 =>
                {
                    Assembly assembly = null;
                    var filePath = Path.Combine(exeDir, x1);
                    if (File.Exists(filePath))
                    {
                        var fullPathName = Path.GetFullPath(filePath);
                        try
                        {
                            if (!fullPathNames.Contains(fullPathName))
                            {
                                assembly = Assembly.LoadFrom(fullPathName);
                                fullPathNames.Add(fullPathName);
                            }
                        }
                        catch
                        {
                            Trace.WriteLine(string.Format("Failed to load {0}.", filePath));
                        }
                    }
                    return assembly;
                })
                .Where(x1 => x1 != null)
                .ToArray();

            // Except drops assemblies already in AssemblySource and also removes duplicates within
            // the combined list, because it yields distinct elements.
            return list.Concat(typeAssemblies).Concat(loaded).Except(AssemblySource.Instance);
        }
    }
}
