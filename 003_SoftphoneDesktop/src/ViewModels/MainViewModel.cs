using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Extensions.Logging;

namespace Softphone.Desktop.ViewModels;

/// <summary>
/// Binding context of the shell and the desktop shell page. It is a singleton, so the page's
/// every OnAppearing calls InitializeAsync and only the first call does the work. The app pauses its
/// status updates when the machine goes to sleep and resumes them on wake; nothing binds to status
/// on this view model, so pausing only records the state.
/// </summary>
public class MainViewModel : ObservableObject, IDisposable
{
    private readonly ILogger<MainViewModel>? _logger;
    private bool _initialized;
    private bool _statusUpdatesPaused;

    public MainViewModel(ILogger<MainViewModel>? logger = null)
    {
        _logger = logger;
    }

    public Task InitializeAsync()
    {
        if (_initialized)
            return Task.CompletedTask;
        _initialized = true;
        _logger?.LogInformation("Main view model initialized");
        return Task.CompletedTask;
    }

    public void PauseStatusUpdates()
    {
        _statusUpdatesPaused = true;
        _logger?.LogInformation("Status updates paused");
    }

    public void ResumeStatusUpdates()
    {
        // Resuming when not paused changes nothing.
        if (!_statusUpdatesPaused)
            return;
        _statusUpdatesPaused = false;
        _logger?.LogInformation("Status updates resumed");
    }

    public void Dispose()
    {
        _statusUpdatesPaused = true;
    }
}
