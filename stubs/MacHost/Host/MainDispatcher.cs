// Stands in for MAUI's main-thread dispatcher on Mac Catalyst: dispatches onto the host's main loop
// and gives timers that fire on it. Installed with DispatcherProvider.SetCurrent.
using Microsoft.Maui.Dispatching;

namespace Stubs.MacHost;

internal sealed class MainDispatcherProvider : IDispatcherProvider
{
    private readonly MainDispatcher _dispatcher;

    public MainDispatcherProvider(MainLoop loop) => _dispatcher = new MainDispatcher(loop);

    /// <summary>
    /// Only the main thread has a dispatcher; other threads get null, as background threads do on
    /// the Mac.
    /// </summary>
    public IDispatcher? GetForCurrentThread() => _dispatcher.IsDispatchRequired ? null : _dispatcher;
}

internal sealed class MainDispatcher : IDispatcher
{
    private readonly MainLoop _loop;

    public MainDispatcher(MainLoop loop) => _loop = loop;

    public bool IsDispatchRequired => !_loop.IsMainThread;

    public bool Dispatch(Action action)
    {
        _loop.Post(action);
        return true;
    }

    public bool DispatchDelayed(TimeSpan delay, Action action)
    {
        _loop.PostDelayed(delay, action);
        return true;
    }

    public IDispatcherTimer CreateTimer() => new MainLoopTimer(_loop);
}

internal sealed class MainLoopTimer : IDispatcherTimer
{
    private readonly MainLoop _loop;
    private IDisposable? _pending;

    public MainLoopTimer(MainLoop loop) => _loop = loop;

    public TimeSpan Interval { get; set; }

    public bool IsRepeating { get; set; } = true;

    public bool IsRunning { get; private set; }

    public event EventHandler? Tick;

    public void Start()
    {
        if (IsRunning)
            return;
        IsRunning = true;
        Schedule();
    }

    public void Stop()
    {
        IsRunning = false;
        _pending?.Dispose();
        _pending = null;
    }

    private void Schedule()
    {
        _pending = _loop.PostDelayed(Interval, () =>
        {
            if (!IsRunning)
                return;
            if (!IsRepeating)
                IsRunning = false;
            Tick?.Invoke(this, EventArgs.Empty);
            if (IsRunning)
                Schedule();
        });
    }
}
