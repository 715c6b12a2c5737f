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

            public override void Post(SendOrPostCallback d, object state) => _queue.Add((d, state));

            public override void Send(SendOrPostCallback d, object state) => throw new NotSupportedException("Send is not supported while running synchronously.");

            public override SynchronizationContext CreateCopy() => this;

            public void Complete() => _queue.CompleteAdding();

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
