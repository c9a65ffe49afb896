// Stand-in for the Windows Phone runtime: the UI thread's dispatcher, its timers and its SynchronizationContext.
using System;
using System.Collections.Generic;
using System.Threading;

namespace System.Windows.Threading
{
    public class Dispatcher
    {
        [ThreadStatic]
        private static Dispatcher current;

        private readonly object _lock = new object();
        private readonly Queue<Action> _queue = new Queue<Action>();
        private readonly List<DispatcherTimer> _timers = new List<DispatcherTimer>();
        private readonly ManualResetEvent _ended = new ManualResetEvent(false);
        private Thread _thread;
        private bool _shutdown;

        internal static Dispatcher Current
        {
            get { return current; }
        }

        internal static Dispatcher Start()
        {
            Dispatcher dispatcher = new Dispatcher();
            ManualResetEvent started = new ManualResetEvent(false);
            dispatcher._thread = new Thread(() =>
            {
                current = dispatcher;
                SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(dispatcher));
                started.Set();
                dispatcher.Run();
            });
            dispatcher._thread.IsBackground = true;
            dispatcher._thread.Name = "UI";
            dispatcher._thread.Start();
            started.WaitOne();
            return dispatcher;
        }

        public bool CheckAccess()
        {
            return Thread.CurrentThread == _thread;
        }

        /// <summary>
        /// Returns nothing in this stub, whereas Silverlight's BeginInvoke returns a
        /// DispatcherOperation; queued actions run one at a time, in the order queued, on the UI
        /// thread.
        /// </summary>
        public void BeginInvoke(Action a)
        {
            lock (_lock)
            {
                _queue.Enqueue(a);
                Monitor.PulseAll(_lock);
            }
        }

        public void BeginInvoke(Delegate d, params object[] args)
        {
            BeginInvoke(() => d.DynamicInvoke(args));
        }

        // Host only: runs the action on the UI thread and returns after it ran.
        public void Invoke(Action a)
        {
            if (CheckAccess())
            {
                Run(a);
                return;
            }
            ManualResetEvent done = new ManualResetEvent(false);
            BeginInvoke(() =>
            {
                Run(a);
                done.Set();
            });
            WaitHandle.WaitAny(new WaitHandle[] { done, _ended });
        }

        public void InvokeShutdown()
        {
            lock (_lock)
            {
                _shutdown = true;
                Monitor.PulseAll(_lock);
            }
            _ended.Set();
        }

        internal void SetTimer(DispatcherTimer timer, bool enabled)
        {
            lock (_lock)
            {
                _timers.Remove(timer);
                if (enabled)
                {
                    _timers.Add(timer);
                }
                Monitor.PulseAll(_lock);
            }
        }

        private void Run()
        {
            while (true)
            {
                Action next = null;
                DispatcherTimer due = null;
                lock (_lock)
                {
                    while (next == null && due == null)
                    {
                        if (_shutdown)
                        {
                            return;
                        }
                        DateTime now = DateTime.UtcNow;
                        DateTime wake = DateTime.MaxValue;
                        foreach (DispatcherTimer timer in _timers)
                        {
                            if (timer.Due <= now)
                            {
                                due = timer;
                                break;
                            }
                            if (timer.Due < wake)
                            {
                                wake = timer.Due;
                            }
                        }
                        if (due != null)
                        {
                            due.Due = now + due.Interval;
                        }
                        else if (_queue.Count > 0)
                        {
                            next = _queue.Dequeue();
                        }
                        else if (wake == DateTime.MaxValue)
                        {
                            Monitor.Wait(_lock);
                        }
                        else
                        {
                            Monitor.Wait(_lock, wake - now + TimeSpan.FromMilliseconds(1));
                        }
                    }
                }
                Run(due != null ? due.RaiseTick : next);
            }
        }

        private static void Run(Action a)
        {
            try
            {
                a();
            }
            catch (Exception e)
            {
                WindowsPhone.Phone.Escaped(e);
            }
        }
    }

    public class DispatcherTimer
    {
        private readonly Dispatcher _dispatcher = Dispatcher.Current;

        internal DateTime Due;

        public TimeSpan Interval { get; set; }
        public bool IsEnabled { get; private set; }
        public event EventHandler Tick;

        public void Start()
        {
            Due = DateTime.UtcNow + Interval;
            IsEnabled = true;
            _dispatcher.SetTimer(this, true);
        }

        public void Stop()
        {
            IsEnabled = false;
            _dispatcher.SetTimer(this, false);
        }

        internal void RaiseTick()
        {
            if (IsEnabled && Tick != null)
            {
                Tick(this, EventArgs.Empty);
            }
        }
    }

    internal class DispatcherSynchronizationContext : SynchronizationContext
    {
        private readonly Dispatcher _dispatcher;

        public DispatcherSynchronizationContext(Dispatcher dispatcher)
        {
            _dispatcher = dispatcher;
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            _dispatcher.BeginInvoke(() => d(state));
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            _dispatcher.Invoke(() => d(state));
        }

        public override SynchronizationContext CreateCopy()
        {
            return new DispatcherSynchronizationContext(_dispatcher);
        }
    }
}
