// Stand-in for the Android-only pieces of MAUI that its plain net10.0 build lacks: the current
// activity that Platform.Init sets, and the main thread that MAUI dispatches to. An app sets the
// dispatcher with DispatcherProvider.SetCurrent before it builds its MauiApp.
using System.Collections.Concurrent;
using Android.App;
using Android.OS;
using Microsoft.Maui.Dispatching;

public static class PlatformStandIn
{
    static Activity? _currentActivity;

    extension(Microsoft.Maui.ApplicationModel.Platform)
    {
        public static Activity? CurrentActivity => _currentActivity;

        public static void Init(Activity activity, Bundle? bundle) => _currentActivity = activity;
    }
}

namespace AndroidStandIn
{
    /// <summary>
    /// The main thread: one thread that runs what is dispatched to it, in order. An await on it
    /// goes on on it, as on a phone's main looper.
    /// </summary>
    public sealed class MainThreadDispatcher : SynchronizationContext, IDispatcherProvider, IDispatcher
    {
        readonly BlockingCollection<Action> _queue = [];
        readonly Thread _thread;

        public MainThreadDispatcher()
        {
            _thread = new Thread(() =>
            {
                SetSynchronizationContext(this);
                foreach (var action in _queue.GetConsumingEnumerable())
                    action();
            }) { IsBackground = true, Name = "main" };
            _thread.Start();
        }

        public IDispatcher? GetForCurrentThread() => this;

        public bool IsDispatchRequired => Thread.CurrentThread != _thread;

        public bool Dispatch(Action action)
        {
            _queue.Add(action);
            return true;
        }

        public override void Post(SendOrPostCallback d, object? state) => Dispatch(() => d(state));

        public bool DispatchDelayed(TimeSpan delay, Action action)
        {
            Task.Delay(delay).ContinueWith(_ => Dispatch(action));
            return true;
        }

        public IDispatcherTimer CreateTimer() => throw new NotSupportedException("No timer on this main thread");
    }
}
