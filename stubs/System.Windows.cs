// Stands in for the Windows Phone platform: the UI thread (Deployment.Current.Dispatcher) and DispatcherTimer.
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Windows.Threading;

namespace System.Windows
{
    public class Deployment
    {
        private static readonly Deployment current = new Deployment();

        private readonly Dispatcher dispatcher = new Dispatcher();

        public static Deployment Current
        {
            get { return current; }
        }

        public Dispatcher Dispatcher
        {
            get { return dispatcher; }
        }
    }
}

namespace System.Windows.Threading
{
    /// <summary>
    /// One thread that runs the actions handed to it, in the order they came.
    /// </summary>
    public class Dispatcher
    {
        private readonly BlockingCollection<Action> actions = new BlockingCollection<Action>();

        internal Dispatcher()
        {
            Thread thread = new Thread(Run);
            thread.IsBackground = true;
            thread.Name = "Dispatcher";
            thread.Start();
        }

        public void BeginInvoke(Action action)
        {
            actions.Add(action);
        }

        private void Run()
        {
            foreach (Action action in actions.GetConsumingEnumerable())
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    // A throwing action is written to standard error and the loop goes on; on the
                    // phone an exception left unhandled on the UI thread reaches
                    // Application.UnhandledException instead.
                    Console.Error.WriteLine("Unhandled exception on the dispatcher: " + e);
                }
            }
        }
    }

    /// <summary>
    /// Raises Tick on the dispatcher every Interval until stopped.
    /// </summary>
    public class DispatcherTimer
    {
        private Timer timer;

        public TimeSpan Interval { get; set; }

        public event EventHandler Tick;

        public void Start()
        {
            Stop();
            timer = new Timer(delegate(object state)
            {
                Deployment.Current.Dispatcher.BeginInvoke(delegate()
                {
                    EventHandler tick = Tick;
                    if (timer != null && tick != null)
                    {
                        tick(this, EventArgs.Empty);
                    }
                });
            }, null, Interval, Interval);
        }

        public void Stop()
        {
            if (timer != null)
            {
                timer.Dispose();
                timer = null;
            }
        }
    }
}
