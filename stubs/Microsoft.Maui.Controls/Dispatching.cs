// Stand-in for Microsoft.Maui.Dispatching: work is dispatched on the calling thread; timers tick on a System.Threading.Timer.
namespace Microsoft.Maui.Dispatching
{
    public interface IDispatcher
    {
        IDispatcherTimer CreateTimer();
    }

    public interface IDispatcherTimer
    {
        TimeSpan Interval { get; set; }
        event EventHandler Tick;
        void Start();
        void Stop();
    }

    public sealed class Dispatcher : IDispatcher
    {
        private static readonly Dispatcher Shared = new();

        public static IDispatcher GetForCurrentThread() => Shared;

        public IDispatcherTimer CreateTimer() => new Timer();

        // Ticks one at a time: the next interval starts when a tick's handlers have returned.
        private sealed class Timer : IDispatcherTimer
        {
            // A running timer is kept alive here, as the platform's loop keeps it, so the garbage collector can't stop it.
            private static readonly HashSet<Timer> Running = new();
            private System.Threading.Timer _timer;

            public TimeSpan Interval { get; set; }
            public bool IsRunning { get; private set; }
            public event EventHandler Tick;

            public void Start()
            {
                if (IsRunning) return;
                IsRunning = true;
                lock (Running) Running.Add(this);
                _timer = new System.Threading.Timer(_ => Fire(), null, Interval, Timeout.InfiniteTimeSpan);
            }

            public void Stop()
            {
                IsRunning = false;
                lock (Running) Running.Remove(this);
                _timer?.Dispose();
                _timer = null;
            }

            private void Fire()
            {
                if (!IsRunning) return;
                Tick?.Invoke(this, EventArgs.Empty);
                if (IsRunning) _timer?.Change(Interval, Timeout.InfiniteTimeSpan);
                else Stop();
            }
        }
    }

    public static class DispatcherExtensions
    {
        // Calls back every interval until the callback returns false.
        public static void StartTimer(this IDispatcher dispatcher, TimeSpan interval, Func<bool> callback)
        {
            var timer = dispatcher.CreateTimer();
            timer.Interval = interval;
            timer.Tick += (_, _) => { if (!callback()) timer.Stop(); };
            timer.Start();
        }
    }
}
