using System;
using System.Windows;
using SignalStudio.Framework.Shell;

namespace SignalStudio
{
    /// <summary>
    /// The program's start: the WPF application and the bootstrapper that composes the program,
    /// handles the command line and shows the shell when the application starts up.
    /// </summary>
    public class App : Application
    {
        public App()
        {
            // The bootstrapper hooks this application's Startup and Exit events, which also keep it alive.
            new MefBootstrapper();
        }

        [STAThread]
        public static void Main()
        {
            new App().Run();
        }
    }
}
