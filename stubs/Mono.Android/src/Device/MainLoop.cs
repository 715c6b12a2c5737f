// The device's main thread (Android's main looper): runs posted work and timers one at a time; work that throws crashes the app.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace HuntTagDevice
{
    public sealed class MainLoop
    {
        private readonly object _gate = new object();
        private readonly Queue<Action> _queue = new Queue<Action>();
        private readonly List<LoopTimer> _timers = new List<LoopTimer>();
        private readonly Stopwatch _clock = Stopwatch.StartNew();
        private Thread _thread;
        private bool _running;
        private int _background;
        private TimeSpan _lastActivity;

        /// <summary>Runs on the main thread after each piece of work (the screen keeps the shown page's elements attached).</summary>
        internal event Action AfterWork;

        public bool IsMainThread => Thread.CurrentThread == _thread;

        public bool IsStarted => _thread != null;

        internal TimeSpan Now => _clock.Elapsed;

        /// <summary>Starts the main thread; Xamarin.Essentials' MainThread then answers for it.</summary>
        public void Start()
        {
            lock (_gate)
            {
                if (_thread != null)
                {
                    return;
                }
                _thread = new Thread(Run) { Name = "main", IsBackground = true };
                _thread.Start();
            }
            Xamarin.Essentials.MainThread.IsMainThreadProvider = () => IsMainThread;
        }

        public void Post(Action action)
        {
            lock (_gate)
            {
                _queue.Enqueue(action);
                Monitor.PulseAll(_gate);
            }
        }

        /// <summary>Runs the action once on the main thread after the delay.</summary>
        public LoopTimer PostDelayed(TimeSpan delay, Action action)
        {
            return Schedule(delay, TimeSpan.Zero, () =>
            {
                action();
                return false;
            });
        }

        /// <summary>Device.StartTimer: the callback runs on the main thread every interval for as long as it returns true.</summary>
        public LoopTimer StartTimer(TimeSpan interval, Func<bool> callback)
        {
            return Schedule(interval, interval, callback);
        }

        /// <summary>Runs the function on the main thread and returns its result (at once when called on the main thread).</summary>
        public T Invoke<T>(Func<T> function)
        {
            if (IsMainThread)
            {
                return function();
            }
            if (!IsStarted)
            {
                throw new InvalidOperationException("The device's main loop has not started (Phone.Boot).");
            }

            var result = default(T);
            using (var done = new ManualResetEventSlim())
            {
                Post(() =>
                {
                    try
                    {
                        result = function();
                    }
                    finally
                    {
                        done.Set();
                    }
                });
                done.Wait();
            }
            return result;
        }

        public void Invoke(Action action)
        {
            Invoke(() =>
            {
                action();
                return true;
            });
        }

        /// <summary>
        /// Waits until no work is queued or running, no timer is due and no device background work (workers) runs,
        /// and that has lasted <paramref name="quiet"/>. False when <paramref name="max"/> passed first.
        /// </summary>
        public bool WaitIdle(TimeSpan quiet, TimeSpan max)
        {
            var deadline = Now + max;
            lock (_gate)
            {
                while (true)
                {
                    var now = Now;
                    var busy = _queue.Count > 0 || _running || _background > 0 || _timers.Any(t => t.Due <= now);
                    if (!busy && now - _lastActivity >= quiet)
                    {
                        return true;
                    }
                    if (now >= deadline)
                    {
                        return false;
                    }
                    var wait = busy ? TimeSpan.FromMilliseconds(20) : quiet - (now - _lastActivity);
                    Monitor.Wait(_gate, wait < deadline - now ? wait : deadline - now);
                }
            }
        }

        internal void BeginBackground()
        {
            lock (_gate)
            {
                _background++;
            }
        }

        internal void EndBackground()
        {
            lock (_gate)
            {
                _background--;
                _lastActivity = Now;
                Monitor.PulseAll(_gate);
            }
        }

        internal void Cancel(LoopTimer timer)
        {
            lock (_gate)
            {
                timer.Canceled = true;
                _timers.Remove(timer);
                Monitor.PulseAll(_gate);
            }
        }

        private LoopTimer Schedule(TimeSpan delay, TimeSpan interval, Func<bool> callback)
        {
            var timer = new LoopTimer(this, interval, callback);
            lock (_gate)
            {
                timer.Due = Now + (delay < TimeSpan.Zero ? TimeSpan.Zero : delay);
                _timers.Add(timer);
                Monitor.PulseAll(_gate);
            }
            return timer;
        }

        private void Run()
        {
            SynchronizationContext.SetSynchronizationContext(new LoopSynchronizationContext(this));
            while (true)
            {
                Action work = null;
                lock (_gate)
                {
                    while (work == null)
                    {
                        var now = Now;
                        var next = _timers.OrderBy(t => t.Due).FirstOrDefault();
                        // Queued work always runs before any timer, even a timer that fell due
                        // earlier; Android's looper keeps posted and delayed messages in one queue
                        // ordered by due time.
                        if (_queue.Count > 0)
                        {
                            work = _queue.Dequeue();
                        }
                        else if (next != null && next.Due <= now)
                        {
                            _timers.Remove(next);
                            work = () => Fire(next);
                        }
                        else if (next != null)
                        {
                            Monitor.Wait(_gate, next.Due - now);
                        }
                        else
                        {
                            Monitor.Wait(_gate);
                        }
                    }
                    _running = true;
                }

                try
                {
                    work();
                    AfterWork?.Invoke();
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine("[device] the app crashed on the main thread: " + e);
                    throw;
                }
                finally
                {
                    lock (_gate)
                    {
                        _running = false;
                        _lastActivity = Now;
                        Monitor.PulseAll(_gate);
                    }
                }
            }
        }

        private void Fire(LoopTimer timer)
        {
            if (timer.Canceled)
            {
                return;
            }
            var again = timer.Callback();
            lock (_gate)
            {
                if (again && !timer.Canceled)
                {
                    timer.Due = Now + timer.Interval;
                    _timers.Add(timer);
                }
            }
        }

        private sealed class LoopSynchronizationContext : SynchronizationContext
        {
            private readonly MainLoop _loop;

            public LoopSynchronizationContext(MainLoop loop)
            {
                _loop = loop;
            }

            public override void Post(SendOrPostCallback d, object state) => _loop.Post(() => d(state));

            public override void Send(SendOrPostCallback d, object state) => _loop.Invoke(() => d(state));

            public override SynchronizationContext CreateCopy() => this;
        }
    }

    public sealed class LoopTimer
    {
        private readonly MainLoop _loop;

        internal LoopTimer(MainLoop loop, TimeSpan interval, Func<bool> callback)
        {
            _loop = loop;
            Interval = interval;
            Callback = callback;
        }

        internal TimeSpan Due { get; set; }

        internal TimeSpan Interval { get; }

        internal Func<bool> Callback { get; }

        internal bool Canceled { get; set; }

        public void Cancel() => _loop.Cancel(this);
    }
}
