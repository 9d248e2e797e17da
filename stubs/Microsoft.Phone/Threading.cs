// Stand-in for Silverlight's dispatcher on the phone: one UI thread that runs queued work in
// order. The phone stand-in (stubs/Phone) drives the app through it.
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace System.Windows.Threading
{
    public class Dispatcher
    {
        private readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();
        private readonly Thread _thread;

        internal Dispatcher()
        {
            _thread = new Thread(Run) { IsBackground = true, Name = "UI thread" };
            _thread.Start();
        }

        /// <summary>Set by the phone: told of an exception that Application.UnhandledException left unhandled.</summary>
        internal static Action<Exception> Crashed = e => Console.Error.WriteLine(e);

        public bool CheckAccess() => Thread.CurrentThread == _thread;

        public void BeginInvoke(Action action) => _queue.Add(action);

        /// <summary>Runs the action on the UI thread and waits for it (the phone's own entry point).</summary>
        internal void Invoke(Action action)
        {
            if (CheckAccess())
            {
                Execute(action);
                return;
            }
            using (var done = new ManualResetEventSlim())
            {
                _queue.Add(() =>
                {
                    try { Execute(action); }
                    finally { done.Set(); }
                });
                done.Wait();
            }
        }

        private void Run()
        {
            foreach (var action in _queue.GetConsumingEnumerable())
            {
                Execute(action);
            }
        }

        private static void Execute(Action action)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                if (!Application.RaiseUnhandledException(ex)) Crashed(ex);
            }
        }
    }

    /// <summary>
    /// Raises Tick on the UI thread every Interval until stopped. It counts on a thread of its own,
    /// so a busy thread pool does not hold a tick back past the user's next input, and it waits
    /// for each tick to be handled before counting the next.
    /// </summary>
    public class DispatcherTimer
    {
        private volatile object _run;

        public TimeSpan Interval { get; set; }

        public event EventHandler Tick;

        public void Start()
        {
            Stop();
            var run = _run = new object();
            new Thread(() =>
            {
                while (_run == run)
                {
                    Thread.Sleep(Interval);
                    Deployment.Current.Dispatcher.Invoke(() =>
                    {
                        if (_run == run) Tick?.Invoke(this, EventArgs.Empty);
                    });
                }
            }) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            _run = null;
        }
    }
}
