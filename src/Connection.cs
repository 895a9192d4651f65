using System;

namespace SignalStudio
{
    /// <summary>
    /// The instruments open for one operation.
    /// </summary>
    public class Connection : IDisposable
    {
        public void Dispose()
        {
        }
    }
}
