using System;
using System.ServiceModel;

namespace SignalStudio
{
    /// <summary>
    /// What a remote client can ask of the program: the operations of the File menu.
    /// </summary>
    [ServiceContract]
    public interface IRemoteApplication
    {
        /// <summary>
        /// Puts the applications back to their defaults (File New).
        /// </summary>
        [OperationContract]
        void Reset();

        /// <summary>
        /// Loads a settings file (File Open).
        /// </summary>
        [OperationContract]
        void Recall(string fileName);

        /// <summary>
        /// Stores the settings in a file (File Save).
        /// </summary>
        [OperationContract]
        void Save(string fileName);
    }

    /// <summary>
    /// Serves <see cref="IRemoteApplication"/> over a named pipe for remote control of the program.
    /// </summary>
    public static class RemotingService
    {
        private static ServiceHost host;

        /// <summary>
        /// Opens the service at <paramref name="baseAddress"/> (a net.pipe address), handing each
        /// call to <paramref name="manager"/>. Calls run one at a time on WCF's own threads, so they
        /// are served while the UI thread waits (the /id hand-shake blocks it).
        /// </summary>
        public static void Start(ApplicationManager manager, string baseAddress)
        {
            host = new ServiceHost(new RemoteApplication(manager), new Uri(baseAddress));
            host.AddServiceEndpoint(typeof(IRemoteApplication), new NetNamedPipeBinding(), string.Empty);
            host.Open();
        }

        [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Single, UseSynchronizationContext = false)]
        private class RemoteApplication : IRemoteApplication
        {
            private readonly ApplicationManager manager;

            public RemoteApplication(ApplicationManager manager)
            {
                this.manager = manager;
            }

            public void Reset()
            {
                manager.Reset();
            }

            public void Recall(string fileName)
            {
                manager.Recall(fileName);
            }

            public void Save(string fileName)
            {
                manager.Save(fileName);
            }
        }
    }
}
