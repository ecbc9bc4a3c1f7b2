/*
 * Manages the SIP accounts held locally. It covers create, update and delete built on the API
 * request types, a default account, and registration and its loss. It also tracks network and push
 * gateway status, message-waiting counts, and per-account preferences such as codecs and DTMF
 * mode. Accounts are keyed by Guid or found by AOR as a username and domain pair. Four events
 * report registration changes and account adds, updates and deletes.
 */
using Softphone.Shared.Models;
using DataModels.ApiModels.SoftPhone;
using DataModels.Enums;

namespace Softphone.Shared.Services.Interfaces;

public interface ISipAccountService
{
    Task<List<SipAccount>> GetAccountsAsync();
    Task<SipAccount?> GetAccountAsync(Guid accountId);
    Task<SipAccount?> GetAccountByAorAsync(string username, string domain);
    /// <summary>
    /// Synchronous counterpart of GetAccountByAorAsync, usable where awaiting is not possible. It
    /// may return null.
    /// </summary>
    SipAccount? GetLoadedAccountByAor(string username, string domain);
    Task<SipAccount?> GetDefaultAccountAsync();
    Task<SipAccount> CreateAccountAsync(CreateSipAccountRequest request);
    /// <summary>
    /// The IsUpdate flag in the tuple tells the caller whether an existing account was changed or a
    /// new one was created.
    /// </summary>
    Task<(SipAccount Account, bool IsUpdate)> CreateOrUpdateAccountAsync(CreateSipAccountRequest request);
    Task<SipAccount> UpdateAccountAsync(Guid accountId, UpdateSipAccountRequest request);
    Task<bool> DeleteAccountAsync(Guid accountId);
    Task<bool> SetDefaultAccountAsync(Guid accountId);
    
    /// <summary>
    /// Registration takes only the account id, not credentials, and returns the API's
    /// SipRegistrationResponse.
    /// </summary>
    Task<SipRegistrationResponse> RegisterAccountAsync(Guid accountId);
    Task<bool> UnregisterAccountAsync(Guid accountId);
    Task<bool> UnregisterAllAccountsAsync();
    Task<List<SipAccount>> GetRegisteredAccountsAsync();
    Task<bool> TestAccountCredentialsAsync(Guid accountId);
    Task RefreshRegistrationsAsync();

    /// <summary>
    /// Handles the loss of an account's registration.
    /// </summary>
    Task<bool> HandleRegistrationLossAsync(Guid accountId);
    /// <summary>
    /// The error text is optional and defaults to null, for statuses with no failure to report.
    /// </summary>
    Task<bool> UpdateRegistrationStatusAsync(Guid accountId, SipRegistrationStatus status, string? error = null);
    /// <summary>Records the account's network status and push gateways.</summary>
    Task SetNetStatusAsync(Guid accountId, bool isOnNet, string? matchedDomainName = null, List<SipPushGatewayInfo>? pushGateways = null);

    /// <summary>
    /// Ensures the account's server endpoints are available.
    /// </summary>
    Task EnsureEndpointsAsync(
        Guid accountId,
        CancellationToken cancellationToken = default);
    /// <summary>
    /// Takes the new and the previous message count plus a UTC time, so the change is known from
    /// the call itself. For example, newCount 3 with oldCount 1 means two more waiting messages.
    /// </summary>
    Task RecordMwiUpdateAsync(Guid accountId, int newCount, int oldCount, DateTime atUtc);
    Task AcknowledgeMwiAsync(Guid accountId);
    Task SetMwiConfigAsync(Guid accountId, bool subscribeEnabled, string? subscribeUriOverride, string? voicemailShortcode);

    /// <summary>Persists the user-pinned push gateway region, or clears it with null.</summary>
    Task SetPreferredPushGatewayRegionAsync(Guid accountId, string? region);

    /// <summary>Persists per-account audio codec preferences.</summary>
    Task SetCodecPreferencesAsync(Guid accountId, CodecPreferences preferences);

    /// <summary>
    /// Persists the per-account DTMF mode.
    /// </summary>
    Task SetDtmfModeAsync(Guid accountId, DtmfMode mode);

    /// <summary>
    /// Registration changes have their own event, apart from AccountUpdated, so listeners that care
    /// only about registration need not handle every account edit.
    /// </summary>
    event EventHandler<SipAccountRegistrationEventArgs> AccountRegistrationChanged;
    event EventHandler<SipAccountEventArgs> AccountAdded;
    event EventHandler<SipAccountEventArgs> AccountUpdated;
    event EventHandler<SipAccountEventArgs> AccountDeleted;
}
