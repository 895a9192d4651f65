// Replaces Caliburn.Micro's WPF platform package (not served here; only Caliburn.Micro.Core is):
// BootstrapperBase and AssemblySource, written from the program's bootstrapper.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;

namespace Caliburn.Micro
{
    /// <summary>
    /// The assemblies searched for views and composed by the bootstrapper.
    /// </summary>
    public static class AssemblySource
    {
        public static readonly IObservableCollection<Assembly> Instance = new BindableCollection<Assembly>();
    }

    /// <summary>
    /// Starts the framework: Initialize fills AssemblySource from SelectAssemblies, runs Configure,
    /// routes IoC to GetInstance, GetAllInstances and BuildUp, and, with an application, calls
    /// OnStartup and OnExit on its Startup and Exit events.
    /// </summary>
    public abstract class BootstrapperBase
    {
        private readonly bool useApplication;
        private bool isInitialized;

        /// <param name="useApplication">Whether to hook the running <see cref="System.Windows.Application"/>.</param>
        protected BootstrapperBase(bool useApplication = true)
        {
            this.useApplication = useApplication;
        }

        /// <summary>
        /// The application this bootstrapper runs in, set by Initialize when it uses one.
        /// </summary>
        protected Application Application { get; set; }

        /// <summary>
        /// Starts the framework once; later calls do nothing. With an application, it must be
        /// called before the application's Startup event is raised.
        /// </summary>
        public void Initialize()
        {
            if (isInitialized)
            {
                return;
            }
            isInitialized = true;

            PlatformProvider.Current = new XamlPlatformProvider();
            AssemblySource.Instance.AddRange(SelectAssemblies());

            if (useApplication)
            {
                Application = Application.Current;
                if (Application == null)
                {
                    throw new InvalidOperationException("The bootstrapper needs a running Application; create it after the Application.");
                }
                Application.Startup += OnStartup;
                Application.Exit += OnExit;
            }

            Configure();

            IoC.GetInstance = GetInstance;
            IoC.GetAllInstances = GetAllInstances;
            IoC.BuildUp = BuildUp;
        }

        /// <summary>
        /// Sets up the container; called by Initialize once AssemblySource is filled.
        /// </summary>
        protected virtual void Configure()
        {
        }

        /// <summary>
        /// The assemblies to search for views; by default the one that holds the bootstrapper.
        /// </summary>
        protected virtual IEnumerable<Assembly> SelectAssemblies()
        {
            return new[] { GetType().Assembly };
        }

        /// <summary>
        /// Resolves one instance of <paramref name="service"/>; by default a new instance.
        /// </summary>
        protected virtual object GetInstance(Type service, string key)
        {
            return Activator.CreateInstance(service == typeof(IWindowManager) ? typeof(WindowManager) : service);
        }

        /// <summary>
        /// Resolves all instances of <paramref name="service"/>; by default one new instance.
        /// </summary>
        protected virtual IEnumerable<object> GetAllInstances(Type service)
        {
            return new[] { Activator.CreateInstance(service) };
        }

        /// <summary>
        /// Satisfies the dependencies of an existing instance; by default nothing.
        /// </summary>
        protected virtual void BuildUp(object instance)
        {
        }

        /// <summary>
        /// Called on the application's Startup event.
        /// </summary>
        protected virtual void OnStartup(object sender, StartupEventArgs e)
        {
        }

        /// <summary>
        /// Called on the application's Exit event.
        /// </summary>
        protected virtual void OnExit(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Shows the view model that IoC resolves for <typeparamref name="TViewModel"/> in a window,
        /// which becomes the application's main window.
        /// </summary>
        /// <param name="settings">Window properties to set, by name.</param>
        protected Task DisplayRootViewForAsync<TViewModel>(IDictionary<string, object> settings = null)
        {
            var windowManager = IoC.Get<IWindowManager>();
            return windowManager.ShowWindowAsync(IoC.GetInstance(typeof(TViewModel), null), null, settings);
        }

        /// <summary>
        /// The same as <see cref="DisplayRootViewForAsync{TViewModel}"/>, without waiting for the
        /// activation to finish.
        /// </summary>
        protected void DisplayRootViewFor<TViewModel>(IDictionary<string, object> settings = null)
        {
            DisplayRootViewForAsync<TViewModel>(settings);
        }
    }
}
