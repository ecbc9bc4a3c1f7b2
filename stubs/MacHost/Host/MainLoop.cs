// Stands in for the main run loop of a Mac app (the loop UIApplication.Main runs on the main
// thread): work posted to it runs one item at a time on that thread, timed work runs when its time
// comes, and the loop runs until Stop is called.
namespace Stubs.MacHost;

public sealed class MainLoop
{
    private readonly object _lock = new();
    private readonly Queue<Action> _work = new();
    private readonly List<(DateTime due, long seq, Action action)> _timed = new();
    private long _seq;
    private bool _stopped;

    public static MainLoop Current { get; } = new();

    public Thread? Thread { get; private set; }

    public bool IsMainThread => Thread == System.Threading.Thread.CurrentThread;

    public void Post(Action action)
    {
        lock (_lock)
        {
            _work.Enqueue(action);
            Monitor.Pulse(_lock);
        }
    }

    /// <summary>
    /// Runs the action on the loop once the delay has passed; the returned object cancels it if it
    /// has not run yet.
    /// </summary>
    public IDisposable PostDelayed(TimeSpan delay, Action action)
    {
        var entry = new TimedEntry(this);
        lock (_lock)
        {
            entry.Seq = ++_seq;
            _timed.Add((DateTime.UtcNow + delay, entry.Seq, action));
            Monitor.Pulse(_lock);
        }
        return entry;
    }

    public void Stop()
    {
        lock (_lock)
        {
            _stopped = true;
            Monitor.Pulse(_lock);
        }
    }

    /// <summary>
    /// Runs posted work on the calling thread, which becomes the main thread, until Stop. An
    /// exception thrown by a work item ends the loop and reaches the caller, as an uncaught
    /// exception on the main thread ends a Mac app.
    /// </summary>
    public void Run()
    {
        Thread = System.Threading.Thread.CurrentThread;
        SynchronizationContext.SetSynchronizationContext(new MainLoopSynchronizationContext(this));
        while (true)
        {
            Action? next = null;
            lock (_lock)
            {
                while (!_stopped && next == null)
                {
                    if (_work.Count > 0)
                    {
                        next = _work.Dequeue();
                        break;
                    }
                    var now = DateTime.UtcNow;
                    var wait = TimeSpan.FromMilliseconds(-1);
                    if (_timed.Count > 0)
                    {
                        var first = _timed.MinBy(t => (t.due, t.seq));
                        if (first.due <= now)
                        {
                            _timed.Remove(first);
                            next = first.action;
                            break;
                        }
                        wait = first.due - now;
                    }
                    Monitor.Wait(_lock, wait);
                }
                if (_stopped)
                    return;
            }
            next!();
        }
    }

    private void Cancel(long seq)
    {
        lock (_lock)
        {
            _timed.RemoveAll(t => t.seq == seq);
        }
    }

    private sealed class TimedEntry : IDisposable
    {
        private readonly MainLoop _loop;

        public TimedEntry(MainLoop loop) => _loop = loop;

        public long Seq { get; set; }

        public void Dispose() => _loop.Cancel(Seq);
    }
}

/// <summary>
/// Continuations of awaits begun on the main thread come back to the main loop, as they do on the
/// main thread of a Mac app.
/// </summary>
internal sealed class MainLoopSynchronizationContext : SynchronizationContext
{
    private readonly MainLoop _loop;

    public MainLoopSynchronizationContext(MainLoop loop) => _loop = loop;

    public override void Post(SendOrPostCallback d, object? state) => _loop.Post(() => d(state));

    public override void Send(SendOrPostCallback d, object? state)
    {
        if (_loop.IsMainThread)
        {
            d(state);
            return;
        }
        using var done = new ManualResetEventSlim();
        Exception? error = null;
        _loop.Post(() =>
        {
            try { d(state); }
            catch (Exception ex) { error = ex; }
            finally { done.Set(); }
        });
        done.Wait();
        if (error != null)
            throw error;
    }

    public override SynchronizationContext CreateCopy() => this;
}
