using DataModels.ApiModels.SoftPhone;
using DataModels.Enums;
using Microsoft.Extensions.Logging;
using Softphone.Shared.Models;
using Softphone.Shared.Services.Interfaces;

namespace Softphone.Shared.Services;

/// <summary>
/// Service for managing SIP accounts and registration
/// </summary>
public class SipAccountService : ISipAccountService
{
    private readonly List<SipAccount> _accounts = new();
    private readonly ILogger<SipAccountService> _logger;
    private readonly IApiService _apiService;
    private readonly IStorageService _storageService;
    private readonly ITokenManager _tokenManager;
    private readonly ISipDomainLookupService? _domainLookupService;
    private readonly IProtectedDataAvailability _protectedData;
    private readonly SemaphoreSlim _accountsLock = new(1, 1);
    private const string AccountsStorageKey = "sip_accounts";
    // Single-flight init gate. _initTask is the one ongoing load attempt:
    // concurrent callers await the same task instead of each re-running the
    // load. Guard mutations of _initTask with _initGate.
    private readonly SemaphoreSlim _initGate = new(1, 1);
    private Task? _initTask;
    
    // Events
    public event EventHandler<SipAccountRegistrationEventArgs>? AccountRegistrationChanged;
    public event EventHandler<SipAccountEventArgs>? AccountAdded;
    public event EventHandler<SipAccountEventArgs>? AccountUpdated;
    public event EventHandler<SipAccountEventArgs>? AccountDeleted;
    
    public SipAccountService(
        ILogger<SipAccountService> logger,
        IApiService apiService,
        IStorageService storageService,
        ITokenManager tokenManager,
        ISipDomainLookupService? domainLookupService = null,
        IProtectedDataAvailability? protectedData = null)
    {
        _logger = logger;
        _apiService = apiService;
        _storageService = storageService;
        _tokenManager = tokenManager;
        _domainLookupService = domainLookupService;
        _protectedData = protectedData ?? new AlwaysAvailableProtectedData();

        // Passes a reference to this not-yet-fully-constructed instance; the token manager must
        // not call back into the service during this call.
        _tokenManager.SetSipAccountService(this);

        // Recover from the boot-before-unlock load: once protected storage
        // opens, reload the accounts that were skipped at startup.
        _protectedData.BecameAvailable += OnProtectedDataBecameAvailable;

        // The task is discarded on purpose: failures are logged inside EnsureInitializedAsync and
        // a rethrown load failure is observed by the continuation, so nothing escapes unobserved.
        // Every public member awaits it again before touching the list.
        _ = EnsureInitializedAsync().ContinueWith(t => _ = t.Exception, TaskContinuationOptions.OnlyOnFaulted); // Start lazy load; awaiting EnsureInitializedAsync() before each access
    }
    
    /// <summary>
    /// Ensures the single ongoing account load has completed. If the load
    /// failed, the failed task is retired so a later access retries instead
    /// of serving the failed task.
    /// </summary>
    private async Task EnsureInitializedAsync()
    {
        Task startedInit;
        await _initGate.WaitAsync();
        try
        {
            // Start the load if nothing is current, otherwise join the current attempt.
            _initTask ??= LoadAccountsFromStorageAsync();
            startedInit = _initTask;
        }
        finally
        {
            _initGate.Release();
        }

        try
        {
            // Every caller that joined this attempt sees the same failure; each then asks
            // ClearInitTaskAsync to retire it, and the reference check there makes only the first
            // of those calls clear it. Storage-unavailable failures are swallowed, so callers go on
            // to read an empty list for this access; other failures are rethrown to the caller.
            await startedInit;
        }
        catch (StorageUnavailableException ex)
        {
            // Expected before first unlock, so it is logged as a warning without the stack trace,
            // unlike other load failures.
            _logger.LogWarning("[SIP-ACCOUNTS] {Message} — will retry on next access", ex.Message);
            await ClearInitTaskAsync(startedInit);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "[SIP-ACCOUNTS] Account load failed — will retry on next access");
            await ClearInitTaskAsync(startedInit);
            throw;
        }
    }

    /// <summary>
    /// Retires a failed load attempt so the next access starts a fresh one,
    /// unless a concurrent caller has already retired it and replaced it.
    /// </summary>
    private async Task ClearInitTaskAsync(Task attempted)
    {
        await _initGate.WaitAsync();
        try
        {
            // A concurrent caller may already have retired this attempt and started a new one;
            // clearing only when the field still holds the attempted task stops a healthy newer
            // load from being discarded.
            if (ReferenceEquals(_initTask, attempted))
            {
                _initTask = null;
            }
        }
        finally
        {
            _initGate.Release();
        }
    }

    private void OnProtectedDataBecameAvailable(object? sender, EventArgs e)
    {
        // Protected storage is readable now: discard the current load attempt
        // and reload the accounts from storage.
        _ = Task.Run(async () =>
        {
            try
            {
                // Runs on the thread pool so the availability event's raiser never waits on the
                // gates or on storage I/O.
                await _initGate.WaitAsync();
                try
                {
                    // The current attempt is dropped even if it succeeded, so the next
                    // EnsureInitializedAsync starts a fresh read now that storage can be opened. A
                    // load still running keeps going and its Clear/AddRange may run alongside the
                    // new one; whichever finishes last decides the list.
                    _initTask = null;
                }
                finally
                {
                    _initGate.Release();
                }

                await EnsureInitializedAsync();
                await _accountsLock.WaitAsync();
                int count;
                try
                {
                    count = _accounts.Count;
                }
                finally
                {
                    _accountsLock.Release();
                }

                _logger.LogInformation(
                    "[SIP-ACCOUNTS] Reloaded after protected storage became available — {Count} account(s)",
                    count);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "[SIP-ACCOUNTS] Reload after unlock failed");
            }
        });
    }
    
    /// <summary>
    /// Loads accounts from storage.
    /// </summary>
    private async Task LoadAccountsFromStorageAsync()
    {
        // If the device has not been unlocked since boot, protected storage cannot
        // be read yet. Do NOT cache an empty account list in that state —
        // surface the condition so the caller retries on a later access.
        if (!_protectedData.IsAvailable)
        {
            // Throwing rather than returning leaves _accounts untouched, so an empty list is never
            // taken as the real, loaded state.
            throw new StorageUnavailableException(
                "Protected storage is unavailable (device not unlocked since boot); cannot read SIP accounts");
        }

        try
        {
            var accounts = await _storageService.GetAsync<List<SipAccount>>(AccountsStorageKey);

            // Protected storage can turn unreadable between the availability check
            // and the load. Never fold that into a plain "no accounts" result.
            if (accounts == null && !_protectedData.IsAvailable)
            {
                throw new StorageUnavailableException(
                    "Protected storage became unavailable while reading SIP accounts");
            }

            if (accounts != null)
            {
                // Reset registration status (registration state is always transient)
                // and clear stored error strings so they are not resurfaced at boot.
                foreach (var account in accounts)
                {
                    // Registration state is persisted with each save, so a stored Registered or
                    // failed value would otherwise show at boot before any REGISTER happens.
                    account.RegistrationStatus = SipRegistrationStatus.Unregistered;
                    account.RegistrationError = null;
                }

                await _accountsLock.WaitAsync();
                try
                {
                    // Clear before AddRange so a reload replaces the list rather than appending
                    // duplicates of every account.
                    _accounts.Clear();
                    _accounts.AddRange(accounts);
                }
                finally
                {
                    _accountsLock.Release();
                }

                // Only refresh from the domain lookup for accounts that have no
                // cached endpoints; accounts loaded with endpoints don't need a
                // network round-trip on every app start.
                foreach (var account in accounts.Where(a => a.Endpoints.Count == 0))
                {
                    // The Id is copied into a local so each background task closes over its own
                    // account.
                    var captured = account.Id;
                    // Fire-and-forget; RefreshNetStatusAsync returns early when no lookup service
                    // is set or the domain is blank.
                    _ = Task.Run(() => RefreshNetStatusAsync(captured, force: false));
                }
            }
        }
        catch (StorageUnavailableException)
        {
            // Bubble up so the caller does NOT cache an empty result.
            throw;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to load accounts from storage");
            throw;
        }
    }
    
    /// <summary>
    /// Saves accounts to storage
    /// </summary>
    private async Task SaveAccountsToStorageAsync()
    {
        try
        {
            // Callers hold _accountsLock while calling this, so the list is not changed during
            // serialization. Save failures are only logged; the in-memory change stays and is
            // retried on the next save.
            await _storageService.SetAsync(AccountsStorageKey, _accounts);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to save accounts to storage");
        }
    }
    
    /// <summary>
    /// Gets all SIP accounts
    /// </summary>
    public async Task<List<SipAccount>> GetAccountsAsync()
    {
        await EnsureInitializedAsync();
        await _accountsLock.WaitAsync();
        try
        {
            // Returns a copy of the list so callers can enumerate without the lock; the SipAccount
            // objects inside are the live, shared instances.
            return _accounts.ToList();
        }
        finally
        {
            _accountsLock.Release();
        }
    }
    
    /// <summary>
    /// Gets account by ID
    /// </summary>
    public async Task<SipAccount?> GetAccountAsync(Guid accountId)
    {
        await EnsureInitializedAsync();
        await _accountsLock.WaitAsync();
        try
        {
            return _accounts.FirstOrDefault(a => a.Id == accountId);
        }
        finally
        {
            _accountsLock.Release();
        }
    }
    
    /// <summary>
    /// Gets the default account (or the first account if no default is set)
    /// </summary>
    public async Task<SipAccount?> GetDefaultAccountAsync()
    {
        await EnsureInitializedAsync();
        await _accountsLock.WaitAsync();
        try
        {
            // When no account has IsDefault set, the first account in list order stands in; null
            // only when the list is empty.
            return _accounts.FirstOrDefault(a => a.IsDefault) ?? _accounts.FirstOrDefault();
        }
        finally
        {
            _accountsLock.Release();
        }
    }
    
    /// <summary>
    /// Gets an account by its AOR (username + domain). Returns null if not found.
    /// </summary>
    public async Task<SipAccount?> GetAccountByAorAsync(string username, string? domain)
    {
        // Blank usernames never match, and init is skipped for them.
        if (string.IsNullOrWhiteSpace(username))
            return null;

        await EnsureInitializedAsync();
        await _accountsLock.WaitAsync();
        try
        {
            return _accounts.FirstOrDefault(a =>
                string.Equals(a.Username, username, StringComparison.OrdinalIgnoreCase) &&
                string.Equals(a.Domain, domain, StringComparison.OrdinalIgnoreCase));
        }
        finally
        {
            _accountsLock.Release();
        }
    }

    /// <summary>
    /// Synchronous best-effort lookup of an already-loaded account by AOR.
    /// Returns null when the account list is not yet loaded or currently locked.
    /// Used by call-path helpers that must not block on async init.
    /// </summary>
    public SipAccount? GetLoadedAccountByAor(string username, string? domain)
    {
        if (string.IsNullOrWhiteSpace(username))
            return null;

        // _initTask may be mid-flight; an incomplete or failed load leaves the
        // list empty and we have nothing sensible to return right now.
        var init = _initTask;
        // Reading _initTask without _initGate is deliberate here: a stale read can only make this
        // return null, never block.
        if (init is null || !init.IsCompletedSuccessfully)
            return null;

        // Try to grab the lock without blocking. _accountsLock.Wait(0) returns
        // false immediately if another caller holds it, so we never stall the
        // synchronous call path.
        if (!_accountsLock.Wait(0))
            return null;

        try
        {
            return _accounts.FirstOrDefault(a =>
                string.Equals(a.Username, username, StringComparison.OrdinalIgnoreCase) &&
                string.Equals(a.Domain, domain, StringComparison.OrdinalIgnoreCase));
        }
        finally
        {
            _accountsLock.Release();
        }
    }

    /// <summary>
    /// Creates or updates an account using AOR (Account of Record: username@domain) as unique identifier.
    /// If an account with the same username and domain exists, it will be updated.
    /// Otherwise, a new account will be created.
    /// </summary>
    public async Task<(SipAccount Account, bool IsUpdate)> CreateOrUpdateAccountAsync(CreateSipAccountRequest request)
    {
        await EnsureInitializedAsync();

        _logger.LogInformation("CreateOrUpdateAccountAsync called for {Username}@{Domain}", request.Username, request.Domain);

        // GetAccountByAorAsync takes the lock itself, so it must be called here before this method
        // acquires _accountsLock.
        var existingAccount = await GetAccountByAorAsync(request.Username, request.Domain);

        if (existingAccount != null)
        {
            // AOR matches — update existing account instead of creating a duplicate
            _logger.LogInformation(
                "Found existing account {AccountId} for AOR {Username}@{Domain}, updating instead of creating",
                existingAccount.Id, request.Username, request.Domain);

            var updateRequest = new UpdateSipAccountRequest
            {
                AccountName = request.AccountName,
                Password = request.Password,
                IsEnabled = true // Assume re-enrollment means it should be registered
            };

            // UpdateAccountAsync may replace the list entry with a new object built from the
            // server response, so the extended fields below are written by looking the Id up again
            // rather than through existingAccount.
            var updated = await UpdateAccountAsync(existingAccount.Id, updateRequest);

            // Update extended fields that might not be in UpdateSipAccountRequest
            await _accountsLock.WaitAsync();
            try
            {
                var account = _accounts.FirstOrDefault(a => a.Id == existingAccount.Id);
                if (account != null)
                {
                    account.AccountName = request.AccountName;
                    account.Port = request.ProxyPort;
                    account.UseSecureTransport = request.UseSecureTransport;
                    if (!string.IsNullOrEmpty(request.OutboundDisplayName))
                    {
                        account.OutboundDisplayName = request.OutboundDisplayName;
                    }
                    if (request.IdentityId.HasValue)
                    {
                        account.IdentityId = request.IdentityId;
                    }
                    await SaveAccountsToStorageAsync();
                }
            }
            finally
            {
                _accountsLock.Release();
            }

            try
            {
                // Password write happens outside _accountsLock; a failure is logged only, since
                // the password is also held on the account object.
                await _storageService.SetSecureAsync($"sip_password_{existingAccount.Id}", request.Password);
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Failed to update password in SecureStorage for account {AccountId}", existingAccount.Id);
            }

            var returnAccount = await GetAccountAsync(existingAccount.Id);
            // Falls back to the UpdateAccountAsync result if the account vanished in between (for
            // example, deleted concurrently).
            return (returnAccount ?? updated, true);
        }
        else
        {
            // No matching AOR — create new account
            _logger.LogInformation("No existing account found for AOR {Username}@{Domain}, creating new account", request.Username, request.Domain);
            var createdAccount = await CreateAccountAsync(request);
            return (createdAccount, false);
        }
    }

    /// <summary>
    /// Creates a new SIP account
    /// </summary>
    public async Task<SipAccount> CreateAccountAsync(CreateSipAccountRequest request)
    {
        try
        {
            await EnsureInitializedAsync();
            // Create account via API
            var dto = await _apiService.CreateSipAccountAsync(request);

            // If API doesn't provide required fields, create the account locally from request
            SipAccount account;
            // An empty Username in the response is taken to mean the server returned no usable
            // account, so a local account with a new Guid is built from the request.
            if (string.IsNullOrEmpty(dto.Username))
            {
                _logger.LogDebug("API returned empty DTO, creating account locally from request");
                account = new SipAccount
                {
                    Id = Guid.NewGuid(),
                    AccountName = request.AccountName,
                    Username = request.Username,
                    Password = request.Password,
                    Domain = request.Domain,
                    Port = request.ProxyPort,
                    UseSecureTransport = request.UseSecureTransport,
                    OutboundDisplayName = request.OutboundDisplayName,
                    IsEnabled = true,
                    AccountType = SipAccountType.SipCredentials,
                    RegistrationStatus = SipRegistrationStatus.Unregistered,
                    IdentityId = request.IdentityId
                };
            }
            else
            {
                account = SipAccount.FromDto(dto);
                // FromDto output gets the request password because the response may omit it.
                account.Password = request.Password; // API may not return password
            }
            
            // Store credentials securely
            try
            {
                await _storageService.SetSecureAsync($"sip_password_{account.Id}", request.Password);
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Failed to store password in SecureStorage for account {AccountId}, password is stored in account object", account.Id);
            }
            
            // Add to local list
            await _accountsLock.WaitAsync();
            try
            {
                // The first account added to an empty list becomes the default, so
                // GetDefaultAccountAsync has an explicit match from the start.
                if (!_accounts.Any())
                {
                    account.IsDefault = true; // First account is default
                }
                
                _accounts.Add(account);
                await SaveAccountsToStorageAsync();
            }
            finally
            {
                _accountsLock.Release();
            }
            
            // Raised after the lock is released so handlers can call back into this service
            // without deadlocking on _accountsLock.
            AccountAdded?.Invoke(this, new SipAccountEventArgs(account));
            // Refresh net status in the background via domain lookup
            _ = Task.Run(() => RefreshNetStatusAsync(account.Id, force: false));
            return account;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to create SIP account");
            throw;
        }
    }
    
    /// <summary>
    /// Sets OnNet status directly.
    /// If not on-net and push gateways provided, picks default region (lowest priority).
    /// </summary>
    public async Task SetNetStatusAsync(Guid accountId, bool isOnNet, string? matchedDomainName = null, List<SipPushGatewayInfo>? pushGateways = null)
    {
        await EnsureInitializedAsync();
        SipAccount? changed = null;
        await _accountsLock.WaitAsync();
        try
        {
            var account = _accounts.FirstOrDefault(a => a.Id == accountId);
            if (account == null) return;

            account.IsOnNet = isOnNet;
            account.LastNetCheckAtUtc = DateTime.UtcNow;

            // Supplied gateways always replace the stored list, even when empty; a null list keeps
            // the old gateways unless the account is now on-net.
            if (pushGateways != null)
            {
                account.PushGateways = pushGateways;
            }
            else if (isOnNet)
            {
                // Clear stale gateways when the server now says this extension is on-net
                // (gateways are an off-net construct).
                account.PushGateways = new List<SipPushGatewayInfo>();
            }

            // Pick default region if off-net, no valid region selected, and gateways available
            if (!isOnNet)
            {
                if (string.IsNullOrWhiteSpace(account.SelectedPushGatewayRegion)
                    || !account.PushGateways.Any(g => string.Equals(g.Region, account.SelectedPushGatewayRegion, StringComparison.OrdinalIgnoreCase)))
                {
                    // Lowest Priority value wins; with priorities 2, 1, 3 the gateway with 1 is
                    // chosen. No gateways leaves the region unchanged.
                    var defaultGateway = account.PushGateways.OrderBy(g => g.Priority).FirstOrDefault();
                    if (defaultGateway != null)
                    {
                        account.SelectedPushGatewayRegion = defaultGateway.Region;
                    }
                }
            }
            else
            {
                // On-net accounts never keep a selected push region.
                account.SelectedPushGatewayRegion = null;
            }

            await SaveAccountsToStorageAsync();
            changed = account;
        }
        finally
        {
            _accountsLock.Release();
        }

        // changed stays null when the account was not found, so no event fires for unknown Ids.
        if (changed != null)
        {
            _logger.LogInformation(
                "Account {AccountId} net status set directly: IsOnNet={IsOnNet}, MatchedDomain={Matched}, DefaultRegion={Region}",
                accountId, isOnNet, matchedDomainName ?? "-", changed.SelectedPushGatewayRegion ?? "-");
            AccountUpdated?.Invoke(this, new SipAccountEventArgs(changed));
        }
    }

    /// <summary>
    /// Records a Message-Waiting-Indication update: the per-account new and old
    /// voicemail counts.
    ///
    /// A rise in the new count resets the "acknowledged" counter, so every new
    /// message shows as unread again.
    /// </summary>
    public async Task RecordMwiUpdateAsync(Guid accountId, int newCount, int oldCount, DateTime atUtc)
    {
        await EnsureInitializedAsync();
        SipAccount? changed = null;
        await _accountsLock.WaitAsync();
        try
        {
            var account = _accounts.FirstOrDefault(a => a.Id == accountId);
            if (account == null) return;

            var previousNewCount = account.MwiNewCount;
            account.MwiNewCount = newCount;
            account.MwiOldCount = oldCount;
            account.MwiLastNotifyAtUtc = atUtc;
            // Example: new count 2 → 3 resets acknowledged to 0, so all 3 show unread. A drop from
            // 5 to 2 with 4 acknowledged caps acknowledged at 2, so acknowledged never exceeds
            // new.
            if (newCount > previousNewCount)
            {
                account.MwiAcknowledgedCount = 0;
            }
            else if (account.MwiAcknowledgedCount > newCount)
            {
                account.MwiAcknowledgedCount = newCount;
            }

            await SaveAccountsToStorageAsync();
            changed = account;
        }
        finally
        {
            _accountsLock.Release();
        }

        if (changed != null)
        {
            AccountUpdated?.Invoke(this, new SipAccountEventArgs(changed));
        }
    }

    /// <summary>
    /// Sets the per-account Message-Waiting-Indication subscription
    /// configuration: whether to subscribe, the explicit SUBSCRIBE target and
    /// the voicemail shortcode.
    /// </summary>
    public async Task SetMwiConfigAsync(Guid accountId, bool subscribeEnabled, string? subscribeUriOverride, string? voicemailShortcode)
    {
        await EnsureInitializedAsync();
        SipAccount? changed = null;
        await _accountsLock.WaitAsync();
        try
        {
            var account = _accounts.FirstOrDefault(a => a.Id == accountId);
            if (account == null) return;

            account.MwiSubscribeEnabled = subscribeEnabled;
            // Blank or whitespace inputs are stored as null, not as empty strings, so "unset" has
            // a single form; others are trimmed.
            account.MwiSubscribeUriOverride = string.IsNullOrWhiteSpace(subscribeUriOverride)
                ? null
                : subscribeUriOverride.Trim();
            account.VoicemailShortcode = string.IsNullOrWhiteSpace(voicemailShortcode)
                ? null
                : voicemailShortcode.Trim();

            await SaveAccountsToStorageAsync();
            changed = account;
        }
        finally
        {
            _accountsLock.Release();
        }

        if (changed != null)
        {
            AccountUpdated?.Invoke(this, new SipAccountEventArgs(changed));
        }
    }

    public async Task SetCodecPreferencesAsync(Guid accountId, CodecPreferences preferences)
    {
        // Checked before init so a null argument fails fast without waiting for the load.
        ArgumentNullException.ThrowIfNull(preferences);

        await EnsureInitializedAsync();
        SipAccount? changed = null;
        await _accountsLock.WaitAsync();
        try
        {
            var account = _accounts.FirstOrDefault(a => a.Id == accountId);
            if (account == null) return;

            account.CodecPreferences = preferences;

            await SaveAccountsToStorageAsync();
            changed = account;
        }
        finally
        {
            _accountsLock.Release();
        }

        if (changed != null)
        {
            AccountUpdated?.Invoke(this, new SipAccountEventArgs(changed));
        }
    }

    public async Task SetDtmfModeAsync(Guid accountId, DtmfMode mode)
    {
        await EnsureInitializedAsync();
        SipAccount? changed = null;
        await _accountsLock.WaitAsync();
        try
        {
            var account = _accounts.FirstOrDefault(a => a.Id == accountId);
            if (account == null) return;

            account.DtmfMode = mode;
            await SaveAccountsToStorageAsync();
            changed = account;
        }
        finally
        {
            _accountsLock.Release();
        }

        if (changed != null)
        {
            AccountUpdated?.Invoke(this, new SipAccountEventArgs(changed));
        }
    }

    public async Task SetPreferredPushGatewayRegionAsync(Guid accountId, string? region)
    {
        await EnsureInitializedAsync();
        SipAccount? changed = null;
        await _accountsLock.WaitAsync();
        try
        {
            var account = _accounts.FirstOrDefault(a => a.Id == accountId);
            if (account == null) return;

            // Not checked against PushGateways; the next net-status update replaces it with the
            // default if it matches no gateway.
            account.SelectedPushGatewayRegion = string.IsNullOrWhiteSpace(region) ? null : region.Trim();
            await SaveAccountsToStorageAsync();
            changed = account;
        }
        finally
        {
            _accountsLock.Release();
        }

        if (changed != null)
        {
            AccountUpdated?.Invoke(this, new SipAccountEventArgs(changed));
        }
    }

    /// <summary>
    /// User acknowledged (viewed) the unread voicemail on this account.
    /// Records how many unread messages have been seen so the "new" badge
    /// clears without losing the count.
    /// </summary>
    public async Task AcknowledgeMwiAsync(Guid accountId)
    {
        await EnsureInitializedAsync();
        SipAccount? changed = null;
        await _accountsLock.WaitAsync();
        try
        {
            var account = _accounts.FirstOrDefault(a => a.Id == accountId);
            if (account == null) return;

            // Only the acknowledged count moves; MwiNewCount is kept so the total is not lost.
            account.MwiAcknowledgedCount = account.MwiNewCount;
            await SaveAccountsToStorageAsync();
            changed = account;
        }
        finally
        {
            _accountsLock.Release();
        }

        if (changed != null)
        {
            AccountUpdated?.Invoke(this, new SipAccountEventArgs(changed));
        }
    }

    public Task EnsureEndpointsAsync(Guid accountId, CancellationToken cancellationToken = default)
    {
        // Endpoints are refreshed via domain lookup
        return RefreshNetStatusAsync(accountId, force: false);
    }

    /// <summary>
    /// Refreshes on-net status and push gateways from the PBX domain lookup endpoint.
    /// </summary>
    private async Task RefreshNetStatusAsync(Guid accountId, bool force)
    {
        // Without a lookup service this is a no-op; it does not await init, so called before the
        // load finishes it finds no account and returns.
        if (_domainLookupService == null)
            return;

        // Read snapshot under lock
        await _accountsLock.WaitAsync();
        SipAccount? snapshot;
        try
        {
            snapshot = _accounts.FirstOrDefault(a => a.Id == accountId);
        }
        finally
        {
            _accountsLock.Release();
        }

        if (snapshot == null || string.IsNullOrWhiteSpace(snapshot.Domain))
            return;

        // Throttle: skip only when we already have BOTH a fresh lookup AND endpoints.
        if (!force
            && snapshot.IsOnNet.HasValue
            && snapshot.LastNetCheckAtUtc.HasValue
            && DateTime.UtcNow - snapshot.LastNetCheckAtUtc.Value < TimeSpan.FromDays(1)
            && snapshot.Endpoints.Count > 0)
        {
            return;
        }

        // The lookup runs outside the lock so a slow network call never holds up other account
        // operations; the account is re-read afterwards in case it was deleted meanwhile.
        var result = await _domainLookupService.LookupAsync(snapshot.Domain);
        if (result == null)
            return; // Lookup failed — preserve existing state

        // Re-read and mutate under lock
        SipAccount? liveAccount = null;
        await _accountsLock.WaitAsync();
        try
        {
            var account = _accounts.FirstOrDefault(a => a.Id == accountId);
            if (account == null) return;

            account.IsOnNet = result.IsOnNet;
            account.LastNetCheckAtUtc = DateTime.UtcNow;
            // Null lists from the lookup become empty lists so later Count and Any calls never see
            // null.
            account.PushGateways = result.PushGateways ?? new List<SipPushGatewayInfo>();
            account.Endpoints = result.Endpoints ?? new List<SipServerEndpointInfo>();
            account.MediaServices = result.MediaServices;

            // A null IsOnNet counts as off-net here.
            if (!(account.IsOnNet ?? false))
            {
                if (account.PushGateways.Count > 0)
                {
                    // Off-net with gateways: validate or default region
                    if (string.IsNullOrWhiteSpace(account.SelectedPushGatewayRegion)
                        || !account.PushGateways.Any(g => string.Equals(g.Region, account.SelectedPushGatewayRegion, StringComparison.OrdinalIgnoreCase)))
                    {
                        var defaultGateway = account.PushGateways.OrderBy(g => g.Priority).FirstOrDefault();
                        if (defaultGateway != null)
                        {
                            account.SelectedPushGatewayRegion = defaultGateway.Region;
                        }
                    }
                }
            }
            else
            {
                // On-net → no push gateway needed
                account.SelectedPushGatewayRegion = null;
            }

            await SaveAccountsToStorageAsync();
            liveAccount = account;
        }
        finally
        {
            _accountsLock.Release();
        }

        if (liveAccount != null)
        {
            _logger.LogInformation(
                "Domain lookup for account {AccountId} ({Domain}): IsOnNet={IsOnNet}, MatchedDomain={Matched}, Endpoints={EndpointCount}, Gateways={GatewayCount}, DefaultRegion={Region}",
                accountId, liveAccount.Domain, result.IsOnNet, result.MatchedDomainName ?? "-",
                liveAccount.Endpoints.Count, liveAccount.PushGateways.Count,
                liveAccount.SelectedPushGatewayRegion ?? "-");

            AccountUpdated?.Invoke(this, new SipAccountEventArgs(liveAccount));
        }
    }

    /// <summary>
    /// Updates an existing SIP account
    /// </summary>
    public async Task<SipAccount> UpdateAccountAsync(Guid accountId, UpdateSipAccountRequest request)
    {
        try
        {
            await EnsureInitializedAsync();
            // Verify account exists
            SipAccount? existingAccount;
            await _accountsLock.WaitAsync();
            // Read under the lock, but the returned object is the live shared instance and is
            // edited after release in the empty-response branch.
            try { existingAccount = _accounts.FirstOrDefault(a => a.Id == accountId); }
            finally { _accountsLock.Release(); }
            if (existingAccount == null)
            {
                throw new InvalidOperationException($"Account {accountId} not found");
            }

            // Update account via API
            var dto = await _apiService.UpdateSipAccountAsync(accountId, request);
            
            // If API doesn't provide required fields, update the existing account
            SipAccount updatedAccount;
            // Empty-response branch edits the live object in place; only non-empty name/display
            // values and a present IsEnabled overwrite existing fields.
            if (string.IsNullOrEmpty(dto.Username))
            {
                _logger.LogDebug("API returned empty DTO, updating account locally from request");
                updatedAccount = existingAccount;
                if (!string.IsNullOrEmpty(request.AccountName))
                {
                    updatedAccount.AccountName = request.AccountName;
                }
                if (!string.IsNullOrEmpty(request.OutboundDisplayName))
                {
                    updatedAccount.OutboundDisplayName = request.OutboundDisplayName;
                }
                if (request.IsEnabled.HasValue)
                {
                    updatedAccount.IsEnabled = request.IsEnabled.Value;
                }
            }
            else
            {
                // A server response replaces the whole object, so local-only fields such as
                // endpoints, MWI counts and codec settings are copied over from the existing one.
                updatedAccount = SipAccount.FromDto(dto);
                updatedAccount.IsDefault = existingAccount.IsDefault;
                updatedAccount.Password = existingAccount.Password;
                updatedAccount.Transport = existingAccount.Transport;
                updatedAccount.AccountType = existingAccount.AccountType;
                updatedAccount.OAuthAccessToken = existingAccount.OAuthAccessToken;
                updatedAccount.OAuthRefreshToken = existingAccount.OAuthRefreshToken;
                updatedAccount.CodecPreferences = existingAccount.CodecPreferences;
                updatedAccount.DtmfMode = existingAccount.DtmfMode;
                updatedAccount.MwiNewCount = existingAccount.MwiNewCount;
                updatedAccount.MwiOldCount = existingAccount.MwiOldCount;
                updatedAccount.MwiLastNotifyAtUtc = existingAccount.MwiLastNotifyAtUtc;
                updatedAccount.MwiAcknowledgedCount = existingAccount.MwiAcknowledgedCount;
                updatedAccount.MwiSubscribeEnabled = existingAccount.MwiSubscribeEnabled;
                updatedAccount.MwiSubscribeUriOverride = existingAccount.MwiSubscribeUriOverride;
                updatedAccount.VoicemailShortcode = existingAccount.VoicemailShortcode;
                updatedAccount.IsOnNet = existingAccount.IsOnNet;
                updatedAccount.LastNetCheckAtUtc = existingAccount.LastNetCheckAtUtc;
                updatedAccount.PushGateways = existingAccount.PushGateways;
                updatedAccount.Endpoints = existingAccount.Endpoints;
                updatedAccount.MediaServices = existingAccount.MediaServices;
                updatedAccount.SelectedPushGatewayRegion = existingAccount.SelectedPushGatewayRegion;
            }
            
            // Update password if provided
            if (!string.IsNullOrEmpty(request.Password))
            {
                updatedAccount.Password = request.Password;
                try
                {
                    await _storageService.SetSecureAsync($"sip_password_{accountId}", request.Password);
                }
                catch (Exception ex)
                {
                    _logger.LogWarning(ex, "Failed to store password in SecureStorage for account {AccountId}, password is stored in account object", accountId);
                }
            }
            
            // Update local list
            await _accountsLock.WaitAsync();
            try
            {
                var index = _accounts.FindIndex(a => a.Id == accountId);
                // If the account was deleted during the API call, nothing is written back and the
                // event below still fires with the returned object.
                if (index >= 0)
                {
                    _accounts[index] = updatedAccount;
                    await SaveAccountsToStorageAsync();
                }
            }
            finally
            {
                _accountsLock.Release();
            }
            
            AccountUpdated?.Invoke(this, new SipAccountEventArgs(updatedAccount));
            // Refresh net status when account becomes enabled (e.g. edited to re-enable)
            if (request.IsEnabled ?? false)
            {
                _ = Task.Run(() => RefreshNetStatusAsync(accountId, force: false));
            }
            return updatedAccount;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to update SIP account {AccountId}", accountId);
            throw;
        }
    }
    
    /// <summary>
    /// Deletes a SIP account
    /// </summary>
    public async Task<bool> DeleteAccountAsync(Guid accountId)
    {
        try
        {
            await EnsureInitializedAsync();
            // The server deletes first; a false result leaves local state and stored password
            // untouched.
            var deleted = await _apiService.DeleteSipAccountAsync(accountId);
            if (!deleted)
            {
                return false;
            }

            // Remove stored credentials
            await _storageService.RemoveSecureAsync($"sip_password_{accountId}");
            
            // Remove from local list
            await _accountsLock.WaitAsync();
            SipAccount? deletedAccount;
            try
            {
                deletedAccount = _accounts.FirstOrDefault(a => a.Id == accountId);
                if (deletedAccount != null)
                {
                    _accounts.Remove(deletedAccount);
                    
                    // If deleted account was default, set another as default
                    if (deletedAccount.IsDefault && _accounts.Any())
                    {
                        // With the default removed, the first remaining account in list order
                        // becomes the new default.
                        _accounts.First().IsDefault = true;
                    }
                    
                    await SaveAccountsToStorageAsync();
                }
            }
            finally
            {
                _accountsLock.Release();
            }
            
            if (deletedAccount != null)
            {
                AccountDeleted?.Invoke(this, new SipAccountEventArgs(deletedAccount));
            }
            
            return true;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to delete SIP account {AccountId}", accountId);
            // All failures, including ones after the server delete succeeded, are reported as
            // false.
            return false;
        }
    }
    
    /// <summary>
    /// Sets an account as the default
    /// </summary>
    public async Task<bool> SetDefaultAccountAsync(Guid accountId)
    {
        await EnsureInitializedAsync();
        await _accountsLock.WaitAsync();
        try
        {
            var account = _accounts.FirstOrDefault(a => a.Id == accountId);
            if (account == null)
                return false;

            // Remove default from all accounts
            foreach (var other in _accounts)
            {
                // Clearing every flag first keeps exactly one default account.
                other.IsDefault = false;
            }

            // Set new default
            account.IsDefault = true;
            await SaveAccountsToStorageAsync();
            // The default account's extension is the one the portal data (history, contacts) is synced for.
            await _tokenManager.SetDefaultExtensionAsync(accountId);
            // This event fires while _accountsLock is held; a handler that awaits a locked method
            // of this service would deadlock.
            AccountUpdated?.Invoke(this, new SipAccountEventArgs(account));
            return true;
        }
        finally
        {
            _accountsLock.Release();
        }
    }
    
    /// <summary>
    /// Registers a SIP account with the server
    /// </summary>
    public async Task<SipRegistrationResponse> RegisterAccountAsync(Guid accountId)
    {
        try
        {
            await EnsureInitializedAsync();
            var account = await GetAccountAsync(accountId);
            if (account == null)
            {
                throw new InvalidOperationException($"Account {accountId} not found");
            }

            // Retrieve password
            var password = await _storageService.GetSecureAsync($"sip_password_{accountId}");
            
            // If not found in SecureStorage, use password from account object
            if (string.IsNullOrEmpty(password))
            {
                password = account.Password;
                if (string.IsNullOrEmpty(password))
                {
                    throw new InvalidOperationException("Account password not found");
                }
            }

            // Update status to registering
            var oldStatus = account.RegistrationStatus;
            // The status is changed on the live shared instance without the lock, and this first
            // event is raised before the API call so listeners can show progress.
            account.RegistrationStatus = SipRegistrationStatus.Registering;
            account.LastRegistrationAttempt = DateTime.UtcNow;
            AccountRegistrationChanged?.Invoke(this, new SipAccountRegistrationEventArgs(
                account, oldStatus, account.RegistrationStatus));

            // Register via API
            var request = new SipRegistrationRequest
            {
                AccountId = accountId,
                DeviceToken = "desktop",
                Platform = "Windows",
                AppVersion = "1.0.0"
            };

            SipRegistrationResponse response;
            try
            {
                response = await _apiService.RegisterSipAccountAsync(request);
            }
            catch (Exception regEx)
            {
                account.RegistrationStatus = SipRegistrationStatus.Failed;
                account.LastError = regEx.Message;
                AccountRegistrationChanged?.Invoke(this, new SipAccountRegistrationEventArgs(
                    account, oldStatus, account.RegistrationStatus, regEx.Message));
                throw;
            }
            
            // Update account status
            account.RegistrationStatus = response.Success ? SipRegistrationStatus.Registered : SipRegistrationStatus.Failed;
            // Failure clears LastRegistered; RegistrationExpiry is copied from the response either
            // way.
            account.LastRegistered = response.Success ? DateTime.UtcNow : null;
            account.RegistrationExpiry = response.ExpiresAt;
            account.LastError = response.Success ? null : response.Message;

            // Authenticate with API for JWT tokens — skip for off-net extensions that
            // have no API account.
            if (account.IsOnNet is false)
            {
                _logger.LogDebug(
                    "Skipping portal JWT auth for off-net extension {Username}@{Domain} — no portal account exists",
                    account.Username, account.Domain ?? "");
            }
            else
            try
            {
                // Check if we already have valid tokens (they might be cached and still valid)
                var hasValidTokens = !string.IsNullOrEmpty(await _tokenManager.GetExtensionTokenAsync(accountId));

                if (hasValidTokens)
                {
                    _logger.LogDebug(
                        "Reusing cached JWT for extension {Username} (ID: {ExtensionId})",
                        account.Username, accountId);
                }
                else
                {
                    _logger.LogInformation(
                        "Authenticating with API for JWT tokens for extension {Username} (ID: {ExtensionId}, Domain: {Domain})", 
                        account.Username, accountId, account.Domain ?? "");
                    // Domain is passed as an empty string when null.
                    hasValidTokens = await _tokenManager.AuthenticateExtensionAsync(accountId, account.Username, account.Domain ?? "", password);
                }
                
                if (hasValidTokens)
                {
                    _logger.LogInformation(
                        "Authenticated with API for extension {Username} (ID: {ExtensionId})",
                        account.Username, accountId);
                }
                else
                {
                    _logger.LogWarning(
                        "Failed to authenticate with API for extension {Username} (ID: {ExtensionId}) - voicemail and other API features may not work",
                        account.Username, accountId);
                }
            }
            catch (Exception authEx)
            {
                _logger.LogError(authEx,
                    "Exception during API authentication for extension {Username} (ID: {ExtensionId})",
                    account.Username, accountId);
            }

            await _accountsLock.WaitAsync();
            try
            {
                // The lock is taken only to keep the list stable during serialization; the status
                // changes above were made without it.
                await SaveAccountsToStorageAsync();
            }
            finally
            {
                _accountsLock.Release();
            }
            
            AccountRegistrationChanged?.Invoke(this, new SipAccountRegistrationEventArgs(
                account, oldStatus, account.RegistrationStatus, response.Success ? null : response.Message));
            
            return response;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to register account {AccountId}", accountId);
            throw;
        }
    }
    
    /// <summary>
    /// Unregisters a SIP account from the server
    /// </summary>
    public async Task<bool> UnregisterAccountAsync(Guid accountId)
    {
        try
        {
            await EnsureInitializedAsync();
            var account = await GetAccountAsync(accountId);
            if (account == null)
                return false;

            var oldStatus = account.RegistrationStatus;
            // Local status becomes Unregistered even when the server call reports failure; the
            // return value carries the server result.
            var success = await _apiService.UnregisterSipAccountAsync(accountId);
            
            // Update account status
            account.RegistrationStatus = SipRegistrationStatus.Unregistered;
            account.LastRegistered = null;
            account.RegistrationExpiry = null;
            
            await _accountsLock.WaitAsync();
            try
            {
                await SaveAccountsToStorageAsync();
            }
            finally
            {
                _accountsLock.Release();
            }
            
            AccountRegistrationChanged?.Invoke(this, new SipAccountRegistrationEventArgs(
                account, oldStatus, account.RegistrationStatus));
            
            return success;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to unregister account {AccountId}", accountId);
            return false;
        }
    }
    
    /// <summary>
    /// Unregisters all active SIP accounts
    /// </summary>
    public async Task<bool> UnregisterAllAccountsAsync()
    {
        await EnsureInitializedAsync();
        var accounts = await GetAccountsAsync();
        // All accounts are unregistered in parallel, whatever their current status; one failure
        // makes the result false without stopping the rest.
        var results = await Task.WhenAll(accounts.Select(a => UnregisterAccountAsync(a.Id)));
        return results.All(r => r);
    }
    
    /// <summary>
    /// Gets accounts that are currently registered
    /// </summary>
    public async Task<List<SipAccount>> GetRegisteredAccountsAsync()
    {
        await EnsureInitializedAsync();
        var accounts = await GetAccountsAsync();
        // Filters a snapshot; statuses can change right after.
        return accounts.Where(a => a.RegistrationStatus == SipRegistrationStatus.Registered).ToList();
    }
    
    /// <summary>
    /// Tests account credentials by registering and then unregistering
    /// </summary>
    public async Task<bool> TestAccountCredentialsAsync(Guid accountId)
    {
        try
        {
            await EnsureInitializedAsync();
            var account = await GetAccountAsync(accountId);
            if (account == null)
                return false;

            // Exceptions from registration are caught below and reported as false.
            var response = await RegisterAccountAsync(accountId);
            
            if (response.Success)
            {
                // Immediately unregister for testing
                await UnregisterAccountAsync(accountId);
            }
            
            return response.Success;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to test account credentials for {AccountId}", accountId);
            return false;
        }
    }
    
    /// <summary>
    /// Refreshes registration for all accounts that need it
    /// </summary>
    public async Task RefreshRegistrationsAsync()
    {
        await EnsureInitializedAsync();
        var registeredAccounts = await GetRegisteredAccountsAsync();
        
        foreach (var account in registeredAccounts)
        {
            // Example: expiry in 4 minutes → re-register; in 6 → skip. An expiry already past
            // gives a negative value and also re-registers. Accounts run one after another, not in
            // parallel.
            if (account.RegistrationExpiry.HasValue && 
                account.RegistrationExpiry.Value.Subtract(DateTime.UtcNow).TotalMinutes < 5)
            {
                // Refresh registration if expiring in less than 5 minutes
                try
                {
                    _ = await RegisterAccountAsync(account.Id);
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Failed to refresh registration for account {AccountId}", account.Id);
                }
            }
        }
    }
    
    /// <summary>
    /// Updates account registration status (for WebSocket status updates)
    /// </summary>
    public async Task<bool> UpdateRegistrationStatusAsync(Guid accountId, SipRegistrationStatus status, string? error = null)
    {
        try
        {
            await EnsureInitializedAsync();
            await _accountsLock.WaitAsync();
            try
            {
                var account = _accounts.FirstOrDefault(a => a.Id == accountId);
                if (account == null)
                {
                    _logger.LogWarning("Cannot update registration status - account {AccountId} not found", accountId);
                    return false;
                }

                var oldStatus = account.RegistrationStatus;
                account.RegistrationStatus = status;
                account.RegistrationError = error;
                
                if (status == SipRegistrationStatus.Registered)
                {
                    // Only a Registered status resets the retry count and stamps LastRegistered;
                    // other statuses keep them.
                    account.LastRegistered = DateTime.UtcNow;
                    account.RegistrationRetryCount = 0;
                }
                
                await SaveAccountsToStorageAsync();
                
                // Raised while holding _accountsLock, unlike most other events here.
                AccountRegistrationChanged?.Invoke(this, new SipAccountRegistrationEventArgs(
                    account, oldStatus, status, error));
                
                return true;
            }
            finally
            {
                _accountsLock.Release();
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to update registration status for account {AccountId}", accountId);
            return false;
        }
    }

    /// <summary>
    /// Handles registration loss and attempts auto-retry
    /// </summary>
    public async Task<bool> HandleRegistrationLossAsync(Guid accountId)
    {
        try
        {
            await EnsureInitializedAsync();
            var account = await GetAccountAsync(accountId);
            if (account == null)
                return false;

            // Increment retry count
            account.RegistrationRetryCount++;
            
            // Wait before retry (exponential backoff)
            var delay = TimeSpan.FromSeconds(Math.Min(Math.Pow(2, account.RegistrationRetryCount), 300));
            await Task.Delay(delay);
            
            var response = await RegisterAccountAsync(accountId);
            if (response.Success)
            {
                account.RegistrationRetryCount = 0;
            }
            
            return response.Success;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to handle registration loss for {AccountId}", accountId);
            return false;
        }
    }
}
