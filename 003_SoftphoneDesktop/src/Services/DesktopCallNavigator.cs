using Microsoft.Extensions.Logging;
using Softphone.Desktop.Views;
using Softphone.Shared.Services;
using Softphone.Shared.Services.Interfaces;
using Softphone.Shared.ViewModels;

namespace Softphone.Desktop.Services
{
    /// <summary>
    /// Shows a call on the desktop: the incoming and active call bars of the main window when it
    /// is up, otherwise the incoming and active call pages as modal windows. The call coordinators
    /// call it for the lifecycle service's show and dismiss events.
    /// </summary>
    public class DesktopCallNavigator
    {
        private readonly IServiceProvider _serviceProvider;
        private readonly CallLifecycleService _callLifecycleService;
        private readonly SipService _sipService;
        private readonly ILoggerFactory? _loggerFactory;
        private readonly ILogger<DesktopCallNavigator>? _logger;

        public DesktopCallNavigator(
            IServiceProvider serviceProvider,
            CallLifecycleService callLifecycleService,
            SipService sipService,
            ILoggerFactory? loggerFactory = null)
        {
            _serviceProvider = serviceProvider;
            _callLifecycleService = callLifecycleService;
            _sipService = sipService;
            _loggerFactory = loggerFactory;
            _logger = loggerFactory?.CreateLogger<DesktopCallNavigator>();
        }

        /// <summary>
        /// The main window's page while it is the one on screen (or the only one built so far).
        /// </summary>
        private DesktopShellPage? FindShellPage() =>
            Shell.Current?.CurrentPage as DesktopShellPage
            ?? _serviceProvider.GetService<DesktopShellPage>();

        /// <summary>
        /// Shows the incoming call and returns its view model, whose answer and decline events the
        /// caller can follow (for the ringtone).
        /// </summary>
        public async Task<IncomingCallViewModel?> ShowIncomingAsync(CallViewModel callViewModel, INavigation navigation)
        {
            var shellPage = FindShellPage();
            if (shellPage != null)
            {
                var viewModel = new IncomingCallViewModel(
                    callViewModel,
                    _callLifecycleService,
                    _serviceProvider.GetService<ICrmService>(),
                    _serviceProvider.GetService<IBrowserService>(),
                    _loggerFactory?.CreateLogger<IncomingCallViewModel>());
                shellPage.ShowIncomingCallBar(viewModel);
                return viewModel;
            }

            var page = _serviceProvider.GetRequiredService<IncomingCallPage>();
            page.ApplyQueryAttributes(new Dictionary<string, object> { ["CallViewModel"] = callViewModel });
            await navigation.PushModalAsync(page, false);
            return page.BindingContext as IncomingCallViewModel;
        }

        /// <summary>Shows the answered or placed call with its controls.</summary>
        public async Task ShowActiveAsync(CallViewModel callViewModel, INavigation navigation)
        {
            var shellPage = FindShellPage();
            if (shellPage != null)
            {
                var viewModel = new ActiveCallViewModel(
                    callViewModel,
                    _sipService,
                    _callLifecycleService,
                    _serviceProvider.GetService<IAudioService>(),
                    _serviceProvider.GetService<IStorageService>(),
                    _loggerFactory?.CreateLogger<ActiveCallViewModel>(),
                    _serviceProvider.GetService<ICrmService>(),
                    _serviceProvider.GetService<IBrowserService>());
                shellPage.ShowActiveCallBar(viewModel);
                return;
            }

            // An incoming call page still on top is replaced by the active one.
            if (navigation.ModalStack.LastOrDefault() is IncomingCallPage)
                await navigation.PopModalAsync(false);
            var page = _serviceProvider.GetRequiredService<ActiveCallPage>();
            page.ApplyQueryAttributes(new Dictionary<string, object> { ["CallViewModel"] = callViewModel });
            await navigation.PushModalAsync(page, false);
        }

        /// <summary>
        /// Takes the call bars down and closes a call window left on top. A call still up (the
        /// first caller, resumed after an announced transfer is cancelled) gets its bar back.
        /// </summary>
        public async Task DismissAsync(INavigation navigation)
        {
            var shellPage = FindShellPage();
            shellPage?.DismissCallBars();

            if (navigation.ModalStack.LastOrDefault() is IncomingCallPage or ActiveCallPage or CallWindow)
            {
                try
                {
                    await navigation.PopModalAsync(false);
                }
                catch (Exception ex)
                {
                    _logger?.LogWarning(ex, "Could not close the call window");
                }
            }

            var remaining = _callLifecycleService.GetActiveCallSnapshots()
                .FirstOrDefault(c => c.CallState is DataModels.ApiModels.SoftPhone.CallState.Connected
                    or DataModels.ApiModels.SoftPhone.CallState.OnHold);
            if (shellPage != null && remaining != null)
                await ShowActiveAsync(remaining, navigation);
        }
    }
}
