namespace Softphone.Shared.Services.Interfaces;

/// <summary>
/// Run work on the platform UI main thread.
/// </summary>
public interface IMainThreadDispatcher
{
    /// <summary>
    /// Lets callers run work inline instead of dispatching when already on the UI thread.
    /// </summary>
    bool IsMainThread { get; }

    /// <summary>
    /// The returned task completes once the action has run on the UI thread.
    /// </summary>
    Task InvokeOnMainThreadAsync(Func<Task> action);
    Task InvokeOnMainThreadAsync(Action action);

    /// <summary>
    /// Queue work on the UI thread without blocking the caller.
    /// </summary>
    void BeginInvokeOnMainThread(Action action);
}
