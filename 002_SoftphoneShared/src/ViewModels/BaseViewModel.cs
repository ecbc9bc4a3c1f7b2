using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Extensions.Logging;

namespace Softphone.Shared.ViewModels;

/// <summary>
/// Base of the app's view models: a title, a busy flag, a logger, and <see cref="ExecuteAsync"/>
/// which runs an operation, logs its failure and keeps the busy flag while it runs.
/// </summary>
public abstract partial class BaseViewModel : ObservableObject
{
    protected readonly ILogger? _logger;

    [ObservableProperty]
    private bool _isBusy;

    [ObservableProperty]
    private string _title = string.Empty;

    protected BaseViewModel()
    {
    }

    protected BaseViewModel(ILogger? logger)
    {
        _logger = logger;
    }

    /// <summary>Called when the view model's page appears.</summary>
    public virtual Task OnAppearingAsync() => Task.CompletedTask;

    /// <summary>Called when the view model's page disappears.</summary>
    public virtual void OnDisappearing()
    {
    }

    /// <summary>Releases event subscriptions when the view model is no longer used.</summary>
    public virtual void Cleanup()
    {
    }

    /// <summary>
    /// Runs <paramref name="operation"/>; an exception is logged with <paramref name="operationName"/>
    /// and not rethrown. With <paramref name="showLoading"/> the view model is busy while it runs.
    /// </summary>
    protected async Task ExecuteAsync(Func<Task> operation, string? operationName = null, bool showLoading = false)
    {
        if (showLoading)
        {
            IsBusy = true;
        }

        try
        {
            await operation();
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "{Operation} failed", operationName ?? "Operation");
        }
        finally
        {
            if (showLoading)
            {
                IsBusy = false;
            }
        }
    }
}
