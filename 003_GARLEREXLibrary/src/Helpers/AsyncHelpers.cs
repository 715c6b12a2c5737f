using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace GARLEREX.Library.Helpers
{
    /// <summary>
    /// Runs asynchronous work to its end from synchronous code, such as a constructor or a property
    /// setter. Continuations posted back to the calling thread run on that thread while it waits,
    /// so a call from the main thread does not deadlock.
    /// </summary>
    public static class AsyncHelpers
    {
        public static void RunSync(Func<Task> task)
        {
            var previousContext = SynchronizationContext.Current;
            var context = new PumpingSynchronizationContext();
            SynchronizationContext.SetSynchronizationContext(context);
            try
            {
                Task work;
                try
                {
                    work = task();
                }
                catch (Exception ex)
                {
                    work = Task.FromException(ex);
                }
                work.ContinueWith(_ => context.Complete(), TaskScheduler.Default);
                context.Run();
                work.GetAwaiter().GetResult();
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previousContext);
            }
        }

        private class PumpingSynchronizationContext : SynchronizationContext
        {
            private readonly BlockingCollection<(SendOrPostCallback, object)> _queue = new BlockingCollection<(SendOrPostCallback, object)>();
            /// <summary>
            /// Work posted after the wait has ended (a continuation of something the work started
            /// and did not await) runs on the thread pool, since the calling thread may be blocked
            /// waiting for it.
            /// </summary>
            public override void Post(SendOrPostCallback d, object state)
            {
                lock (_queue)
                {
                    if (!_queue.IsAddingCompleted)
                    {
                        _queue.Add((d, state));
                        return;
                    }
                }

                ThreadPool.QueueUserWorkItem(_ => d(state));
            }

            public override void Send(SendOrPostCallback d, object state) => throw new NotSupportedException("Send is not supported while running synchronously.");

            public override SynchronizationContext CreateCopy() => this;

            public void Complete()
            {
                lock (_queue)
                {
                    _queue.CompleteAdding();
                }
            }

            public void Run()
            {
                foreach (var (callback, state) in _queue.GetConsumingEnumerable())
                {
                    callback(state);
                }
            }
        }
    }
}
