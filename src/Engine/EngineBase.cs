using System;

namespace SignalStudio
{
    /// <summary>
    /// A processing step. Run does the work; instruments it needs come in through the connection.
    /// </summary>
    public abstract class EngineBase
    {
        protected EngineBase()
            : this(null)
        {
        }

        protected EngineBase(IServiceProvider provider)
        {
            Provider = provider;
            Log = provider?.GetService(typeof(Log)) as Log ?? new Log();
        }

        protected IServiceProvider Provider { get; private set; }

        public Log Log { get; protected set; }

        public abstract void Run(Connection connection = null);
    }
}
