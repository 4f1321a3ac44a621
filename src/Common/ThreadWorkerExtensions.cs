using System;
using System.Threading;

namespace welvitec.Setup.Common
{
    public static class ThreadWorkerExtensions
    {
        /// <summary>
        /// Runs work on a new background thread and hands its result to completed on the caller's
        /// synchronization context (the UI thread); with none, on the worker thread.
        /// </summary>
        public static void ThreadWorker<T>(this WizzardPageViewModelBase page, Func<T> work, Action<T> completed)
        {
            var context = SynchronizationContext.Current;
            new Thread(() =>
            {
                var result = work();
                if (context == null)
                    completed(result);
                else
                    context.Post(state => completed(result), null);
            }) { IsBackground = true }.Start();
        }
    }
}
