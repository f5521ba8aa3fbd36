// Windows Phone platform stand-in (the host): the UI thread. It runs queued work one item at a time
// and, like the phone's, carries a SynchronizationContext, so awaits started on it come back to it.
using System.Collections.Concurrent;
using System.Threading;

namespace System.Windows.Threading
{
    public class Dispatcher
    {
        readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        readonly Thread thread;

        public Dispatcher()
        {
            thread = new Thread(Run) { IsBackground = true, Name = "UI thread" };
            thread.Start();
        }

        public bool CheckAccess()
        {
            return Thread.CurrentThread == thread;
        }

        public void BeginInvoke(Action action)
        {
            queue.Add(action);
        }

        void Run()
        {
            SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(this));
            foreach (var action in queue.GetConsumingEnumerable())
            {
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    // As on the phone, an exception on the UI thread goes to the application's
                    // UnhandledException event; it is printed only when no handler marked it
                    // handled, and the thread goes on with the next item.
                    if (Application.Current == null || !Application.Current.RaiseUnhandledException(ex))
                        Console.Error.WriteLine("[UI thread] unhandled: " + ex);
                }
            }
        }

        class DispatcherSynchronizationContext : SynchronizationContext
        {
            readonly Dispatcher dispatcher;

            public DispatcherSynchronizationContext(Dispatcher dispatcher)
            {
                this.dispatcher = dispatcher;
            }

            public override void Post(SendOrPostCallback d, object state)
            {
                dispatcher.BeginInvoke(() => d(state));
            }

            public override SynchronizationContext CreateCopy()
            {
                return this;
            }
        }
    }

    /// <summary>
    /// The program builds and stops this timer but never starts it, so it never ticks.
    /// </summary>
    public class DispatcherTimer
    {
        public event EventHandler Tick;

        public TimeSpan Interval { get; set; }

        public void Stop()
        {
        }
    }
}
