/*
 * Forwards each main-thread check and dispatch straight to MAUI's MainThread helpers, adding no
 * queuing, marshalling or error handling of its own.
 */
using Microsoft.Maui.ApplicationModel;
using Softphone.Shared.Services.Interfaces;

namespace Softphone.Shared.Services.Platform;

/// <summary>
/// Real <see cref="IMainThreadDispatcher"/> backed by MAUI's
/// <c>MainThread</c>.
/// </summary>
public sealed class MauiMainThreadDispatcher : IMainThreadDispatcher
{
    public bool IsMainThread => MainThread.IsMainThread;

    public Task InvokeOnMainThreadAsync(Func<Task> action)
    {
        return MainThread.InvokeOnMainThreadAsync(action);
    }

    public Task InvokeOnMainThreadAsync(Action action)
    {
        return MainThread.InvokeOnMainThreadAsync(action);
    }

    /// <summary>
    /// Returns at once with no task, so the caller cannot await completion or observe exceptions.
    /// </summary>
    public void BeginInvokeOnMainThread(Action action)
    {
        MainThread.BeginInvokeOnMainThread(action);
    }
}
