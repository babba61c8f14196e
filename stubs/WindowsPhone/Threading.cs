// Stand-in for System.Windows.Threading of the phone SDK: the one UI thread, its Dispatcher and DispatcherTimer.
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace System.Windows.Threading
{
    public class Dispatcher
    {
        internal static readonly Dispatcher UI = new Dispatcher();

        private readonly BlockingCollection<Action> mQueue = new BlockingCollection<Action>();
        private readonly Thread mThread;

        private Dispatcher()
        {
            mThread = new Thread(Run);
            mThread.IsBackground = true;
            mThread.Name = "UI";
            mThread.Start();
        }

        private void Run()
        {
            SynchronizationContext.SetSynchronizationContext(new UISynchronizationContext(this));
            foreach (Action action in mQueue.GetConsumingEnumerable())
            {
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    // An exception from a queued action is only printed and the loop goes on,
                    // whereas on the phone it goes to Application.UnhandledException and, if not
                    // handled there, ends the app.
                    Console.Error.WriteLine("UI thread: " + ex);
                }
            }
        }

        public void BeginInvoke(Action a)
        {
            // Returns nothing, where the phone's BeginInvoke returns a DispatcherOperation.
            mQueue.Add(a);
        }

        internal bool CheckAccess()
        {
            return Thread.CurrentThread == mThread;
        }

        /// <summary>
        /// Runs the action on the UI thread after all that is queued before it, and waits for it.
        /// </summary>
        internal void Invoke(Action a)
        {
            if (CheckAccess())
            {
                a();
                return;
            }
            Exception error = null;
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                BeginInvoke(() =>
                {
                    try
                    {
                        a();
                    }
                    catch (Exception ex)
                    {
                        error = ex;
                    }
                    done.Set();
                });
                done.Wait();
            }
            if (error != null)
            {
                throw new InvalidOperationException("UI thread: " + error.Message, error);
            }
        }

        private class UISynchronizationContext : SynchronizationContext
        {
            private readonly Dispatcher mDispatcher;

            public UISynchronizationContext(Dispatcher dispatcher)
            {
                mDispatcher = dispatcher;
            }

            public override void Post(SendOrPostCallback d, object state)
            {
                mDispatcher.BeginInvoke(() => d(state));
            }

            public override void Send(SendOrPostCallback d, object state)
            {
                mDispatcher.Invoke(() => d(state));
            }
        }
    }

    public class DispatcherTimer
    {
        private Timer mTimer;

        public TimeSpan Interval { get; set; }

        public event EventHandler Tick;

        public void Start()
        {
            Stop();
            Timer timer = null;
            timer = new Timer(state => Dispatcher.UI.BeginInvoke(() =>
            {
                if (mTimer == timer && Tick != null)
                {
                    Tick(this, EventArgs.Empty);
                }
            }), null, Interval, Interval > TimeSpan.Zero ? Interval : TimeSpan.FromMilliseconds(1));
            mTimer = timer;
        }

        public void Stop()
        {
            if (mTimer != null)
            {
                mTimer.Dispose();
                mTimer = null;
            }
        }
    }
}
