/*
 * Keeps the app's SIP and OAuth accounts in an in-memory list that mirrors one serialized entry in
 * general storage, while passwords and tokens go to secure storage under per-account keys. The
 * constructor starts loading that list. Every method that reads or changes the list takes a
 * one-slot semaphore, so those calls run one at a time and queue behind the initial load. Create
 * and update move secrets out of the account object into secure storage before saving the list,
 * then raise the matching event, and delete removes the secure entries as well. Whenever one
 * account is made default, the methods here clear the flag on the others.
 */
using Microsoft.Extensions.Logging;
using Softphone.Shared.Services.Interfaces;
using Softphone.Shared.Models.Accounts;
using System.Text.Json;

namespace Softphone.Mobile.Core.Services.Account;

/// <summary>
/// Client-side implementation of SIP account service for MAUI mobile app
/// Manages accounts locally with secure storage for credentials and tokens
/// </summary>
public class SipAccountLocalService : ISipAccountLocalService
{
    private readonly ILogger<SipAccountLocalService> _logger;
    private readonly IStorageService _storageService;
    /// <summary>
    /// Key of the single storage entry that holds the whole serialized account list.
    /// </summary>
    private const string AccountsKey = "sip_accounts";
    /// <summary>
    /// Password keys are this prefix followed by the account Id, and both SIP-credential and OAuth
    /// accounts use this key for their SIP password.
    /// </summary>
    private const string PasswordKeyPrefix = "sip_pwd_";
    /// <summary>
    /// Token keys are this prefix, the account Id, an underscore and the token type, for example
    /// prefix + Id + "_refresh".
    /// </summary>
    private const string TokenKeyPrefix = "oauth_token_";

    public event EventHandler<AccountChangedEventArgs>? AccountAdded;
    public event EventHandler<AccountChangedEventArgs>? AccountUpdated;
    public event EventHandler<AccountChangedEventArgs>? AccountDeleted;
    public event EventHandler<AccountChangedEventArgs>? DefaultAccountChanged;

    /// <summary>
    /// Working copy of all accounts, guarded by _lock. The getters hand out these same objects, so
    /// changes a caller makes to a returned account land in the cache directly.
    /// </summary>
    private List<AccountBase> _accountsCache = new();
    /// <summary>
    /// A count of one makes this a mutex that can be held across awaits. Every public method except
    /// the password and token accessors holds it while touching the cache.
    /// </summary>
    private readonly SemaphoreSlim _lock = new SemaphoreSlim(1, 1);
    /// <summary>
    /// Set when the stored list could not be read, so the empty cache must not be written back.
    /// </summary>
    private bool _loadFailed;

    /// <summary>
    /// The load is not awaited, but its WaitAsync on the free semaphore completes at once. The lock
    /// is therefore already held when the constructor returns, and every later call waits for the
    /// load to finish.
    /// </summary>
    public SipAccountLocalService(ILogger<SipAccountLocalService> logger, IStorageService storageService)
    {
        _logger = logger;
        _storageService = storageService;
        
        // Load cache on initialization
        _ = LoadAccountsCacheAsync();
    }

    /// <summary>
    /// Replaces the cache with the stored list, or with an empty list when nothing is stored under
    /// the key. An exception from the read leaves the cache empty and sets _loadFailed instead of
    /// propagating, because no caller awaits this task.
    /// </summary>
    private async Task LoadAccountsCacheAsync()
    {
        await _lock.WaitAsync();
        try
        {
            var accounts = await _storageService.GetAsync<List<AccountBase>>(AccountsKey);
            _accountsCache = accounts ?? new List<AccountBase>();
        }
        catch (Exception ex)
        {
            _loadFailed = true;
            _logger.LogError(ex, "Failed to load stored SIP accounts");
        }
        finally
        {
            _lock.Release();
        }
    }

    /// <summary>
    /// Writes the whole cache back under AccountsKey; callers already hold the lock. Once a load
    /// has failed, _loadFailed is never cleared here, so this throws every time and the create,
    /// update, delete and set-default paths surface InvalidOperationException.
    /// </summary>
    private async Task SaveAccountsAsync()
    {
        if (_loadFailed)
        {
            throw new InvalidOperationException("Stored accounts could not be loaded");
        }
        await _storageService.SetAsync(AccountsKey, _accountsCache);
    }

    public async Task<List<AccountBase>> GetAllAccountsAsync()
    {
        await _lock.WaitAsync();
        try
        {
            // ToList gives the caller its own list, so adding or removing items does not touch the
            // cache, but the account objects inside are shared.
            return _accountsCache.ToList();
        }
        finally
        {
            _lock.Release();
        }
    }

    public async Task<AccountBase?> GetAccountAsync(Guid id)
    {
        await _lock.WaitAsync();
        try
        {
            return _accountsCache.FirstOrDefault(a => a.Id == id);
        }
        finally
        {
            _lock.Release();
        }
    }

    /// <summary>
    /// Validation runs before locking, so an invalid account fails without waiting. Any Id the
    /// caller set is overwritten, and the returned object is the instance passed in, now with its
    /// secrets blanked.
    /// </summary>
    public async Task<AccountBase> CreateAccountAsync(AccountBase account)
    {
        if (account == null)
        {
            throw new ArgumentNullException(nameof(account));
        }

        if (!account.IsValid())
        {
            throw new ArgumentException("Account configuration is invalid");
        }

        await _lock.WaitAsync();
        try
        {
            // Set timestamps
            account.Id = Guid.NewGuid();
            account.CreatedAt = DateTime.UtcNow;

            // If this is the first account, make it default
            if (!_accountsCache.Any())
            {
                account.IsDefault = true;
            }
            else if (account.IsDefault)
            {
                // Unset default from other accounts
                foreach (var existingAccount in _accountsCache)
                {
                    // Other accounts are cleared only when the new account asks to be default;
                    // with IsDefault false the existing default is kept.
                    existingAccount.IsDefault = false;
                }
            }

            // Store sensitive data separately in SecureStorage
            if (account is SipCredentialsAccount sipAccount)
            {
                // A null or empty password writes nothing to secure storage.
                if (!string.IsNullOrEmpty(sipAccount.Password))
                {
                    await _storageService.SetSecureAsync($"{PasswordKeyPrefix}{account.Id}", sipAccount.Password);
                    sipAccount.Password = string.Empty; // Don't store in main storage
                }
            }
            else if (account is OAuthAccount oauthAccount)
            {
                // Each OAuth secret goes to its own key. With Id X, the access token lands at
                // oauth_token_X_access, the refresh token at oauth_token_X_refresh and the SIP
                // password at sip_pwd_X, which are the keys GetOAuthTokenAsync and
                // GetAccountPasswordAsync read.
                if (!string.IsNullOrEmpty(oauthAccount.AccessToken))
                {
                    await _storageService.SetSecureAsync($"{TokenKeyPrefix}{account.Id}_access", oauthAccount.AccessToken);
                    oauthAccount.AccessToken = string.Empty;
                }
                if (!string.IsNullOrEmpty(oauthAccount.RefreshToken))
                {
                    await _storageService.SetSecureAsync($"{TokenKeyPrefix}{account.Id}_refresh", oauthAccount.RefreshToken);
                    oauthAccount.RefreshToken = string.Empty;
                }
                if (!string.IsNullOrEmpty(oauthAccount.SipPassword))
                {
                    await _storageService.SetSecureAsync($"{PasswordKeyPrefix}{account.Id}", oauthAccount.SipPassword);
                    oauthAccount.SipPassword = string.Empty;
                }
            }

            // Secrets are written before the list is saved, and AccountAdded fires only after
            // SaveAccountsAsync returns.
            _accountsCache.Add(account);
            await SaveAccountsAsync();

            _logger.LogInformation("Created SIP account: {AccountName} ({Id})", account.AccountName, account.Id);
            AccountAdded?.Invoke(this, new AccountChangedEventArgs(account, AccountChangeType.Added));

            return account;
        }
        finally
        {
            _lock.Release();
        }
    }

    /// <summary>
    /// Returns null when no cached account has the Id, and storage is left untouched in that case.
    /// The passed object replaces the cached one at the same position, so list order is preserved,
    /// including which account DeleteAccountAsync later promotes.
    /// </summary>
    public async Task<AccountBase?> UpdateAccountAsync(AccountBase account)
    {
        if (account == null)
        {
            throw new ArgumentNullException(nameof(account));
        }

        if (!account.IsValid())
        {
            throw new ArgumentException("Account configuration is invalid");
        }

        await _lock.WaitAsync();
        try
        {
            var existingAccount = _accountsCache.FirstOrDefault(a => a.Id == account.Id);
            if (existingAccount == null)
            {
                return null;
            }

            var index = _accountsCache.IndexOf(existingAccount);

            // Update modified timestamp
            account.ModifiedAt = DateTime.UtcNow;

            // Handle default account changes. The caller may pass the cached object itself, so
            // another account still flagged default also counts as a change.
            var becomesDefault = account.IsDefault &&
                (!existingAccount.IsDefault || _accountsCache.Any(a => a.Id != account.Id && a.IsDefault));
            // Example: A is default and B is not. Updating B with IsDefault true makes
            // becomesDefault true through the first test, A is cleared, and DefaultAccountChanged
            // fires after AccountUpdated. Updating A with IsDefault still true, while no other
            // account is default, gives false, so there is no extra event.
            if (becomesDefault)
            {
                foreach (var otherAccount in _accountsCache)
                {
                    if (otherAccount.Id != account.Id)
                    {
                        otherAccount.IsDefault = false;
                    }
                }
            }

            // Update sensitive data in SecureStorage
            if (account is SipCredentialsAccount sipAccount)
            {
                // An empty password here means no change, and the secure value stored earlier
                // stays in place. The same holds for each OAuth secret below.
                if (!string.IsNullOrEmpty(sipAccount.Password))
                {
                    await _storageService.SetSecureAsync($"{PasswordKeyPrefix}{account.Id}", sipAccount.Password);
                    sipAccount.Password = string.Empty;
                }
            }
            else if (account is OAuthAccount oauthAccount)
            {
                if (!string.IsNullOrEmpty(oauthAccount.AccessToken))
                {
                    await _storageService.SetSecureAsync($"{TokenKeyPrefix}{account.Id}_access", oauthAccount.AccessToken);
                    oauthAccount.AccessToken = string.Empty;
                }
                if (!string.IsNullOrEmpty(oauthAccount.RefreshToken))
                {
                    await _storageService.SetSecureAsync($"{TokenKeyPrefix}{account.Id}_refresh", oauthAccount.RefreshToken);
                    oauthAccount.RefreshToken = string.Empty;
                }
                if (!string.IsNullOrEmpty(oauthAccount.SipPassword))
                {
                    await _storageService.SetSecureAsync($"{PasswordKeyPrefix}{account.Id}", oauthAccount.SipPassword);
                    oauthAccount.SipPassword = string.Empty;
                }
            }

            _accountsCache[index] = account;
            await SaveAccountsAsync();

            _logger.LogInformation("Updated SIP account: {AccountName} ({Id})", account.AccountName, account.Id);
            AccountUpdated?.Invoke(this, new AccountChangedEventArgs(account, AccountChangeType.Updated));

            // becomesDefault was worked out before the other accounts were cleared, so it reflects
            // the state before the update.
            if (becomesDefault)
            {
                DefaultAccountChanged?.Invoke(this, new AccountChangedEventArgs(account, AccountChangeType.DefaultChanged));
            }

            return account;
        }
        finally
        {
            _lock.Release();
        }
    }

    /// <summary>
    /// Returns false for an unknown Id. The password key is removed for every account type, and the
    /// token keys only for OAuth accounts.
    /// </summary>
    public async Task<bool> DeleteAccountAsync(Guid id)
    {
        await _lock.WaitAsync();
        try
        {
            var account = _accountsCache.FirstOrDefault(a => a.Id == id);
            if (account == null)
            {
                return false;
            }

            // Remove associated secure storage data
            await _storageService.RemoveSecureAsync($"{PasswordKeyPrefix}{id}");
            if (account is OAuthAccount)
            {
                await _storageService.RemoveSecureAsync($"{TokenKeyPrefix}{id}_access");
                await _storageService.RemoveSecureAsync($"{TokenKeyPrefix}{id}_refresh");
            }

            _accountsCache.Remove(account);

            // Reassign default if needed
            if (account.IsDefault && _accountsCache.Any())
            {
                // Promotes whichever account is now first in list order. For example, with [A
                // default, B, C], deleting A makes B default. Only AccountDeleted is raised for
                // this change.
                _accountsCache.First().IsDefault = true;
            }

            await SaveAccountsAsync();

            _logger.LogInformation("Deleted SIP account: {AccountName} ({Id})", account.AccountName, id);
            AccountDeleted?.Invoke(this, new AccountChangedEventArgs(account, AccountChangeType.Deleted));

            return true;
        }
        finally
        {
            _lock.Release();
        }
    }

    public async Task<AccountBase?> GetDefaultAccountAsync()
    {
        await _lock.WaitAsync();
        try
        {
            // Falls back to the first account when none carries the flag, and returns null only
            // when the cache is empty.
            return _accountsCache.FirstOrDefault(a => a.IsDefault) ?? _accountsCache.FirstOrDefault();
        }
        finally
        {
            _lock.Release();
        }
    }

    /// <summary>
    /// Returns false without changes for an unknown Id. Unlike UpdateAccountAsync, this raises
    /// DefaultAccountChanged even when the account was already default.
    /// </summary>
    public async Task<bool> SetDefaultAccountAsync(Guid id)
    {
        await _lock.WaitAsync();
        try
        {
            var account = _accountsCache.FirstOrDefault(a => a.Id == id);
            if (account == null)
            {
                return false;
            }

            // Unset default from all accounts
            foreach (var acc in _accountsCache)
            {
                acc.IsDefault = false;
            }

            account.IsDefault = true;
            await SaveAccountsAsync();

            DefaultAccountChanged?.Invoke(this, new AccountChangedEventArgs(account, AccountChangeType.DefaultChanged));

            return true;
        }
        finally
        {
            _lock.Release();
        }
    }

    public async Task<int> GetAccountCountAsync()
    {
        await _lock.WaitAsync();
        try
        {
            return _accountsCache.Count;
        }
        finally
        {
            _lock.Release();
        }
    }

    /// <summary>
    /// Returns false instead of throwing for null or invalid input. Accounts with the same Id are
    /// skipped, so checking an already saved account against itself does not report a duplicate.
    /// </summary>
    public async Task<bool> ValidateAccountAsync(AccountBase account)
    {
        if (account == null)
        {
            return false;
        }

        // Validate account integrity
        if (!account.IsValid())
        {
            return false;
        }

        await _lock.WaitAsync();
        try
        {
            // Check for duplicate account (same username@domain)
            var duplicateExists = _accountsCache.Any(a =>
                a.Id != account.Id &&
                a.GetUsername() == account.GetUsername() &&
                a.Domain == account.Domain);

            if (duplicateExists)
            {
                _logger.LogWarning("Duplicate account found for {Username}@{Domain}", 
                    account.GetUsername(), account.Domain);
                return false;
            }

            return true;
        }
        finally
        {
            _lock.Release();
        }
    }

    /// <summary>
    /// The secret accessors go straight to secure storage without the lock and without checking
    /// that the account exists.
    /// </summary>
    public async Task<string?> GetAccountPasswordAsync(Guid accountId)
    {
        return await _storageService.GetSecureAsync($"{PasswordKeyPrefix}{accountId}");
    }

    public async Task SetAccountPasswordAsync(Guid accountId, string password)
    {
        await _storageService.SetSecureAsync($"{PasswordKeyPrefix}{accountId}", password);
    }

    /// <summary>
    /// tokenType becomes the key suffix, so "access" and "refresh" reach the entries written by
    /// create and update, and any other value gives a separate key.
    /// </summary>
    public async Task<string?> GetOAuthTokenAsync(Guid accountId, string tokenType = "access")
    {
        return await _storageService.GetSecureAsync($"{TokenKeyPrefix}{accountId}_{tokenType}");
    }

    public async Task SetOAuthTokenAsync(Guid accountId, string token, string tokenType = "access")
    {
        await _storageService.SetSecureAsync($"{TokenKeyPrefix}{accountId}_{tokenType}", token);
    }

    /// <summary>
    /// OfType filters by runtime type, so each list holds only that subclass, in cache order.
    /// </summary>
    public async Task<List<SipCredentialsAccount>> GetSipAccountsAsync()
    {
        await _lock.WaitAsync();
        try
        {
            return _accountsCache.OfType<SipCredentialsAccount>().ToList();
        }
        finally
        {
            _lock.Release();
        }
    }

    public async Task<List<OAuthAccount>> GetOAuthAccountsAsync()
    {
        await _lock.WaitAsync();
        try
        {
            return _accountsCache.OfType<OAuthAccount>().ToList();
        }
        finally
        {
            _lock.Release();
        }
    }
}
