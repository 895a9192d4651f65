using System;
using System.Threading;

namespace SignalStudio
{
    /// <summary>
    /// Runs actions on the program's UI thread, for models working on other threads.
    /// </summary>
    public abstract class Invoke
    {
        /// <summary>
        /// Queues the action to run on the UI thread and returns at once.
        /// </summary>
        public abstract void Post(Action action);

        /// <summary>
        /// Runs the action on the UI thread and returns when it has finished.
        /// </summary>
        public abstract void Send(Action action);
    }

    /// <summary>
    /// Runs actions through the synchronization context of the thread that created it (the UI
    /// thread, when the bootstrapper creates it at start-up); without one, on the thread pool.
    /// </summary>
    public class SynchronizationInvoke : Invoke
    {
        private readonly SynchronizationContext context;

        public SynchronizationInvoke()
        {
            context = SynchronizationContext.Current ?? new SynchronizationContext();
        }

        public override void Post(Action action)
        {
            context.Post(x => action(), null);
        }

        public override void Send(Action action)
        {
            context.Send(x => action(), null);
        }
    }
}
