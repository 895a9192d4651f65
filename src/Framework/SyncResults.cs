using System;
using System.Collections.Generic;
using Caliburn.Micro;

namespace SignalStudio.Framework
{
    public static class SyncResults
    {
        /// <summary>
        /// The action as a result list for a coroutine: one result that runs it on the calling thread.
        /// </summary>
        public static IEnumerable<IResult> ToSyncResults(this Action action)
        {
            return new IResult[] { new DelegateResult(action) };
        }
    }
}
