using Microsoft.Extensions.Logging;
using Softphone.Desktop.Views;
using Softphone.Shared.Services;
using Softphone.Shared.Services.Interfaces;
using Softphone.Shared.ViewModels;

namespace Softphone.Desktop.Services
{
    /// <summary>
    /// Shows a call on the desktop: the incoming and active call bars of the main window. The call
    /// coordinators call it for the lifecycle service's show and dismiss events.
    /// </summary>
    public class DesktopCallNavigator
    {
        private readonly IServiceProvider _serviceProvider;
        private readonly CallLifecycleService _callLifecycleService;
        private readonly SipService _sipService;
        private readonly ILoggerFactory? _loggerFactory;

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
        }

        /// <summary>The main window's page (a singleton: the one the shell shows).</summary>
        private DesktopShellPage ShellPage => _serviceProvider.GetRequiredService<DesktopShellPage>();

        /// <summary>
        /// Shows the incoming call and returns its view model, whose answer and decline events the
        /// caller can follow (for the ringtone).
        /// </summary>
        public async Task<IncomingCallViewModel?> ShowIncomingAsync(CallViewModel callViewModel, INavigation navigation)
        {
            var viewModel = new IncomingCallViewModel(
                callViewModel,
                _callLifecycleService,
                _serviceProvider.GetService<ICrmService>(),
                _serviceProvider.GetService<IBrowserService>(),
                _loggerFactory?.CreateLogger<IncomingCallViewModel>());
            ShellPage.ShowIncomingCallBar(viewModel);
            return viewModel;
        }

        /// <summary>Shows the answered or placed call with its controls.</summary>
        public async Task ShowActiveAsync(CallViewModel callViewModel, INavigation navigation)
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
            ShellPage.ShowActiveCallBar(viewModel);
        }

        /// <summary>
        /// Takes the call bars down. A call still up (the first caller, resumed after an announced
        /// transfer is cancelled) gets its bar back.
        /// </summary>
        public async Task DismissAsync(INavigation navigation)
        {
            ShellPage.DismissCallBars();

            var remaining = _callLifecycleService.GetActiveCallSnapshots()
                .FirstOrDefault(c => c.CallState is DataModels.ApiModels.SoftPhone.CallState.Connected
                    or DataModels.ApiModels.SoftPhone.CallState.OnHold);
            if (remaining != null)
                await ShowActiveAsync(remaining, navigation);
        }
    }
}
