/*
 * Turns a provisioning token into a local SIP account, showing a dialog on the current MAUI page
 * at each step. The main method first finds a page, then checks the token through the API client
 * and asks the user to confirm. It then redeems the token with device identifiers and creates or
 * updates the account through the SIP account service. After that it records the net status, makes
 * the account the default if it is the only one, and may register it. Every failure path returns
 * false, and exceptions are caught and reported through a best-effort error dialog.
 */
using DataModels.ApiModels.SoftPhone;
using Microsoft.Extensions.Logging;
using Softphone.Shared.Models;
using Softphone.Shared.Services.Interfaces;
using Softphone.Shared.Utilities;

namespace Softphone.Shared.Services
{
    /// <summary>
    /// Holds no state between calls beyond its three injected services, so each token redemption
    /// runs independently.
    /// </summary>
    public class ProvisioningService : IProvisioningService
    {
        private readonly ILogger<ProvisioningService> _logger;
        private readonly IApiClient _apiClient;
        private readonly ISipAccountService _sipAccountService;

        public ProvisioningService(
            ILogger<ProvisioningService> logger,
            IApiClient apiClient,
            ISipAccountService sipAccountService)
        {
            _logger = logger;
            _apiClient = apiClient;
            _sipAccountService = sipAccountService;
        }

        /// <summary>
        /// Handles redemption of a provisioning token and shows UI feedback to the user.
        /// Includes token validation, user confirmation dialog, account creation, and success/error messaging.
        /// </summary>
        /// <param name="token">Provisioning token to redeem</param>
        /// <param name="activateAccountAsync">Optional callback to activate (register) the account after creation. 
        ///   When not supplied, the account is registered through the SIP account service.</param>
        /// <returns>True if provisioning succeeded and account was added/updated, false otherwise</returns>
        public async Task<bool> HandleProvisioningFromTokenAsync(string token, Func<SipAccount, Task>? activateAccountAsync = null)
        {
            // The whole flow sits inside one try, so an exception from the API client, the account
            // service or a dialog turns into false plus an error dialog instead of reaching the
            // caller.
            try
            {
                _logger.LogInformation("Processing provisioning token");

                // Get the current page
                var currentPage = Microsoft.Maui.Controls.Application.Current?.Windows.FirstOrDefault()?.Page
                                  ?? Microsoft.Maui.Controls.Shell.Current;

                // Without a page no dialog can be shown, so the method returns before any API call
                // and the token is never checked or redeemed.
                if (currentPage == null)
                {
                    _logger.LogError("Cannot display provisioning dialogs - no page available");
                    return false;
                }

                // Validate and inspect the provisioning token
                var validationResult = await _apiClient.GetProvisioningTokenInfoAsync(token);

                // When a token is both invalid and expired, the expired message wins. For example,
                // Valid false and Expired true shows "This provisioning token has expired."
                if (!validationResult.Valid || validationResult.Expired)
                {
                    await currentPage.DisplayAlert(
                        "Invalid Token",
                        validationResult.Expired ? "This provisioning token has expired." : "This provisioning token is invalid.",
                        "OK");
                    return false;
                }

                // This check runs only after validity, so a token that is expired and also
                // redeemed gets the expiry message rather than this one.
                if (validationResult.AlreadyRedeemed)
                {
                    await currentPage.DisplayAlert(
                        "Already Used",
                        "This provisioning token has already been redeemed.",
                        "OK");
                    return false;
                }

                // Prompt user to confirm adding the account
                var confirmMessage = $"Account: {validationResult.Metadata.AccountName}\n" +
                                    $"Type: {validationResult.Metadata.CallingPointType}\n" +
                                    $"Server: {validationResult.Metadata.Server}\n" +
                                    $"\nWould you like to add this account?";

                // The two-button alert returns true only for "Add". Cancel returns false before
                // the redeem endpoint is called.
                var shouldAdd = await currentPage.DisplayAlert(
                    "Add Account",
                    confirmMessage,
                    "Add",
                    "Cancel");

                if (!shouldAdd)
                {
                    _logger.LogInformation("User cancelled provisioning");
                    return false;
                }

                // Redeem the provisioning token
                var redeemRequest = new RedeemProvisioningTokenRequest
                {
                    ClientId = GetClientId(),
                    DeviceId = GetDeviceId(),
                    Platform = GetPlatform(),
                    AppVersion = PlatformInfo.AppVersion()
                };

                // Redemption runs only after the user has confirmed, and it sends the client,
                // device, platform and app version values built just above.
                var redeemResult = await _apiClient.RedeemProvisioningTokenAsync(token, redeemRequest);

                // A response that reports success but carries no Account still counts as a
                // failure. The server's error text is shown if present, otherwise a generic
                // message.
                if (!redeemResult.Success || redeemResult.Account == null)
                {
                    await currentPage.DisplayAlert(
                        "Error",
                        redeemResult.Error ?? "Failed to redeem provisioning token.",
                        "OK");
                    return false;
                }

                var credentials = redeemResult.Account;
                _logger.LogInformation("Successfully redeemed provisioning token, creating account");

                // Create the SIP account from provisioned credentials
                var domainToUse = !string.IsNullOrEmpty(credentials.Domain) ? credentials.Domain : credentials.Server;

                // The domain falls back to Server when Domain is null or empty. The port falls
                // back to 5060 when it is zero or negative: Port 0 becomes 5060, while Port 5080
                // stays 5080.
                int portToUse = credentials.Port > 0 ? credentials.Port : 5060;
                // An account name that is null, empty or whitespace is replaced by DisplayName,
                // and that chosen name is used in the request, the logs and the success message.
                string accountName = !string.IsNullOrWhiteSpace(credentials.AccountName)
                    ? credentials.AccountName
                    : credentials.DisplayName;
                _logger.LogInformation("Creating account - Domain: {Domain}, Port: {Port}", domainToUse, portToUse);

                // Secure transport and default status are always false here, whatever the
                // credentials say; the default flag is set separately below.
                var createRequest = new CreateSipAccountRequest
                {
                    AccountName = accountName,
                    OutboundDisplayName = credentials.DisplayName,
                    Username = credentials.Username,
                    Password = credentials.Password,
                    Domain = domainToUse,
                    ProxyPort = portToUse,
                    UseSecureTransport = false,
                    IsDefault = false
                };

                // isUpdate tells whether an existing account was updated rather than created, and
                // it only chooses the wording of the log and the success dialog.
                var (sipAccount, isUpdate) = await _sipAccountService.CreateOrUpdateAccountAsync(createRequest);

                SipAccount createdAccount = sipAccount!;

                // Passes the same domain used in the create request, so it matches the stored
                // account.
                await _sipAccountService.SetNetStatusAsync(createdAccount.Id, true, domainToUse);

                var allAccounts = await _sipAccountService.GetAccountsAsync();
                // A count of exactly one means the provisioned account is the only account, so it
                // becomes the default. When other accounts exist, the current default is left
                // unchanged.
                if (allAccounts.Count == 1)
                {
                    await _sipAccountService.SetDefaultAccountAsync(createdAccount.Id);
                }

                var action = isUpdate ? "updated" : "added";
                _logger.LogInformation("Successfully {Action} provisioned account: {AccountName}", action, accountName);

                // Automatically register the provisioned account if it's enabled
                if (createdAccount.IsEnabled)
                {
                    _logger.LogInformation("Automatically registering provisioned account: {AccountName}", accountName);
                    // A registration failure is only logged as a warning; the account is already
                    // saved, so the success dialog still shows and the method returns true.
                    try
                    {
                        // A supplied callback replaces the service's RegisterAccountAsync; the two
                        // are never both called.
                        if (activateAccountAsync != null)
                        {
                            // Use the supplied activation callback
                            await activateAccountAsync(createdAccount);
                        }
                        else
                        {
                            // Fallback to basic API registration
                            var registerResponse = await _sipAccountService.RegisterAccountAsync(createdAccount.Id);
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.LogWarning(ex, "Failed to automatically register provisioned account: {AccountName}", accountName);
                    }
                }

                // Show success message
                await currentPage.DisplayAlert(
                    "Success",
                    isUpdate
                        ? $"Account '{accountName}' has been updated with new credentials!"
                        : $"Account '{accountName}' has been added successfully!",
                    "OK");

                return true;
            }
            catch (HttpRequestException httpEx)
            {
                // This catch comes before the general handler so that network failures get a
                // connectivity message instead of the raw exception text.
                _logger.LogError(httpEx, "Network error during provisioning");
                await TryShowErrorAsync("Connection Error", "Unable to validate provisioning token. Please check your internet connection and try again.");
                return false;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error processing provisioning token");
                // The exception's own message is shown to the user after the "Failed to add
                // account:" prefix.
                await TryShowErrorAsync("Error", $"Failed to add account: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Tries to show an error alert to the user.
        /// </summary>
        private async Task TryShowErrorAsync(string title, string message)
        {
            // The whole lookup and dialog are guarded because this runs inside the caller's catch
            // blocks, where a throwing alert would escape the provisioning method.
            try
            {
                // Uses the same page lookup as the main method: the first window's page, otherwise
                // Shell.Current.
                var currentPage = Microsoft.Maui.Controls.Application.Current?.Windows.FirstOrDefault()?.Page
                                  ?? Microsoft.Maui.Controls.Shell.Current;

                // With no page the error is not shown at all; only the caller's earlier log entry
                // remains.
                if (currentPage != null)
                {
                    await currentPage.DisplayAlert(title, message, "OK");
                }
            }
            catch
            {
                // The failing exception is swallowed and not attached to this log entry.
                _logger.LogError("Failed to show provisioning error dialog");
            }
        }

        /// <summary>
        /// Gets the client ID.
        /// </summary>
        private string GetClientId()
        {
            // This and the next two helpers forward directly to PlatformInfo; their values go only
            // into the redeem request.
            return PlatformInfo.ProvisioningClientId();
        }

        /// <summary>
        /// Gets the device ID.
        /// </summary>
        private string GetDeviceId()
        {
            return PlatformInfo.ProvisioningDeviceId();
        }

        /// <summary>
        /// Gets the platform name.
        /// </summary>
        private string GetPlatform()
        {
            return PlatformInfo.PlatformDisplay();
        }
    }
}
