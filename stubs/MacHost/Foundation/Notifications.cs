// Stands in for Foundation's NSNotificationCenter (block observers, posted by name) and NSTimer
// (scheduled on the main run loop, here the host's main loop).
using Stubs.MacHost;

namespace Foundation;

public class NSNotification : NSObject
{
    public NSNotification(NSString name, NSObject? obj)
    {
        Name = name;
        Object = obj;
    }

    public NSString Name { get; }

    public NSObject? Object { get; }
}

public class NSNotificationCenter : NSObject
{
    private readonly List<Observer> _observers = new();

    public static NSNotificationCenter DefaultCenter { get; } = new();

    /// <summary>
    /// The observer runs on the thread that posts, as a block observer with no queue does.
    /// </summary>
    public NSObject AddObserver(NSString aName, Action<NSNotification> notify)
    {
        var observer = new Observer(aName, notify);
        lock (_observers)
            _observers.Add(observer);
        return observer;
    }

    public void RemoveObserver(NSObject observer)
    {
        lock (_observers)
            _observers.RemoveAll(o => o.Equals(observer));
    }

    public void PostNotificationName(string name, NSObject? obj)
    {
        var notification = new NSNotification(new NSString(name), obj);
        Observer[] matching;
        lock (_observers)
            matching = _observers.Where(o => (string)o.Name == name).ToArray();
        foreach (var observer in matching)
            observer.Notify(notification);
    }

    private sealed class Observer : NSObject
    {
        public Observer(NSString name, Action<NSNotification> notify)
        {
            Name = name;
            Notify = notify;
        }

        public NSString Name { get; }

        public Action<NSNotification> Notify { get; }
    }
}

public class NSTimer : NSObject
{
    private readonly TimeSpan _interval;
    private readonly Action<NSTimer> _action;
    private IDisposable? _pending;
    private bool _valid = true;

    private NSTimer(TimeSpan interval, Action<NSTimer> action)
    {
        _interval = interval;
        _action = action;
    }

    public static NSTimer CreateRepeatingScheduledTimer(TimeSpan interval, Action<NSTimer> block)
    {
        var timer = new NSTimer(interval, block);
        timer.Schedule();
        return timer;
    }

    public void Invalidate()
    {
        _valid = false;
        _pending?.Dispose();
    }

    /// <summary>
    /// Each next firing is counted from when the block returns, so the period drifts by the block's
    /// run time and any lateness. A system repeating timer keeps to its scheduled firing times.
    /// </summary>
    private void Schedule()
    {
        _pending = MainLoop.Current.PostDelayed(_interval, () =>
        {
            if (!_valid)
                return;
            _action(this);
            if (_valid)
                Schedule();
        });
    }
}
