using Microsoft.Extensions.Logging;

namespace Softphone.Mobile.Core.ViewModels;

/// <summary>
/// Base of the mobile core's view models: the shared base (title, busy flag, logger,
/// ExecuteAsync, OnDisappearing) plus the synchronous <see cref="OnAppearing"/> hook the mobile
/// pages call when they come on screen, and the dispose pattern for view models that hold
/// timers, files or subscriptions.
/// </summary>
public abstract class BaseViewModel : Softphone.Shared.ViewModels.BaseViewModel, IDisposable
{
    protected BaseViewModel(ILogger? logger) : base(logger)
    {
    }

    /// <summary>Called when the view model's page appears.</summary>
    public virtual void OnAppearing()
    {
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>Releases what the view model holds; overrides call the base last.</summary>
    protected virtual void Dispose(bool disposing)
    {
    }
}
