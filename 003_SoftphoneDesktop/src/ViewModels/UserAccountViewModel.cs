/*
 * Exposes the portal sign-in state of an IUserAuthService for binding. The user properties read
 * straight from the service and hold no state of their own, so RaiseUserProperties must run
 * whenever that state may have changed. The constructor subscribes to the service's
 * AuthStateChanged, forwarded to the main thread, and to portal host changes. InitialiseAsync
 * reads the portal host and restores a session, and the sign-in and sign-out commands wrap the
 * service calls with IsBusy and a status message.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using Softphone.Shared.Services.Auth;

namespace Softphone.Desktop.ViewModels;

/// <summary>
/// The signed-in portal user, shown in the sidebar footer and the settings account panel: sign in,
/// sign out, and the session restored at start.
/// </summary>
public partial class UserAccountViewModel : ObservableObject
{
    private readonly IUserAuthService _authService;
    private readonly IPortalHostProvider? _portalHostProvider;
    private readonly ILogger<UserAccountViewModel>? _logger;

    /// <summary>
    /// CanRun reads this flag, and both commands are re-queried when it changes, so neither command
    /// can start while either one is running.
    /// </summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(SignInCommand))]
    [NotifyCanExecuteChangedFor(nameof(SignOutCommand))]
    private bool _isBusy;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasStatusMessage))]
    private string? _statusMessage;

    [ObservableProperty]
    private string _portalLabel = string.Empty;

    public UserAccountViewModel(
        IUserAuthService authService,
        IPortalHostProvider? portalHostProvider = null,
        ILogger<UserAccountViewModel>? logger = null)
    {
        _authService = authService;
        _portalHostProvider = portalHostProvider;
        _logger = logger;

        // The event is forwarded to the main thread before the user properties are raised for the
        // bindings.
        _authService.AuthStateChanged += (_, _) => MainThread.BeginInvokeOnMainThread(RaiseUserProperties);
        if (_portalHostProvider != null)
            _portalHostProvider.PortalHostChanged += (_, url) => PortalLabel = ToLabel(url);
    }

    public bool IsSignedIn => _authService.IsSignedIn;
    public bool IsSignedOut => !_authService.IsSignedIn;
    /// <summary>
    /// False whenever the user is signed out, whatever the service reports about session storage.
    /// </summary>
    public bool IsSessionMemoryOnly => _authService.IsSignedIn && _authService.IsSessionMemoryOnly;

    /// <summary>The user's name, or the e-mail address when the portal gave no name.</summary>
    public string UserLabel => _authService.CurrentUser?.Name is { Length: > 0 } name
        ? name
        : _authService.CurrentUser?.Email ?? string.Empty;

    public string UserEmail => _authService.CurrentUser?.Email ?? string.Empty;

    public bool HasStatusMessage => !string.IsNullOrEmpty(StatusMessage);

    /// <summary>Called once at start: reads the portal host and restores a saved session.</summary>
    public async Task InitialiseAsync()
    {
        try
        {
            if (_portalHostProvider != null)
                PortalLabel = ToLabel(await _portalHostProvider.GetPortalBaseUrlAsync());
            // A failure in either step is only logged; if reading the host throws, the restore is
            // skipped.
            await _authService.TryRestoreAsync();
        }
        catch (Exception ex)
        {
            _logger?.LogWarning(ex, "Could not restore the portal session");
        }
        // Outside the try, so the bindings refresh whether or not the restore succeeded.
        RaiseUserProperties();
    }

    private bool CanRun() => !IsBusy;

    [RelayCommand(CanExecute = nameof(CanRun))]
    private async Task SignIn()
    {
        IsBusy = true;
        StatusMessage = null;
        try
        {
            await _authService.SignInAsync();
        }
        catch (OperationCanceledException)
        {
            // A cancelled sign-in gets its own message and is not logged as a failure.
            StatusMessage = "Sign-in was cancelled.";
        }
        catch (Exception ex)
        {
            _logger?.LogWarning(ex, "Portal sign-in failed");
            StatusMessage = "Sign-in failed. Please try again.";
        }
        finally
        {
            IsBusy = false;
            // Refreshes the bindings after every attempt, whether it succeeds or fails.
            RaiseUserProperties();
        }
    }

    [RelayCommand(CanExecute = nameof(CanRun))]
    private async Task SignOut()
    {
        IsBusy = true;
        StatusMessage = null;
        try
        {
            await _authService.SignOutAsync();
        }
        catch (Exception ex)
        {
            _logger?.LogWarning(ex, "Portal sign-out failed");
            StatusMessage = "Sign-out failed. Please try again.";
        }
        finally
        {
            IsBusy = false;
            RaiseUserProperties();
        }
    }

    private void RaiseUserProperties()
    {
        OnPropertyChanged(nameof(IsSignedIn));
        OnPropertyChanged(nameof(IsSignedOut));
        OnPropertyChanged(nameof(IsSessionMemoryOnly));
        OnPropertyChanged(nameof(UserLabel));
        OnPropertyChanged(nameof(UserEmail));
    }

    /// <summary>The portal's host name, for example "portal.example.com" for its base URL.</summary>
    private static string ToLabel(string? url) =>
        Uri.TryCreate(url, UriKind.Absolute, out var uri) ? uri.Host : url ?? string.Empty;
}
