/*
 * Adapts the shared SIP account service to the mobile account interface, translating between
 * shared SipAccount records and the mobile AccountBase types, SipCredentialsAccount and
 * OAuthAccount. Most reads fetch from the shared service and pass each record through
 * ConvertToAccountBase. Creates and updates are sent as request objects built from the mobile
 * account. Added, updated and deleted notifications from the shared service are re-raised here
 * with converted accounts, while DefaultAccountChanged is raised by SetDefaultAccountAsync itself.
 * Apart from the service reference, the adapter keeps no state of its own.
 */
using DataModels.ApiModels.SoftPhone;
using Softphone.Mobile.Core.Services;
using Softphone.Shared.Models;
using Softphone.Shared.Models.Accounts;
using Softphone.Shared.Services.Interfaces;

namespace Softphone.Mobile.Core.Services.Account;

/// <summary>
/// Adapter that wraps the shared SipAccountService for use in mobile app
/// Converts between mobile AccountBase and shared SipAccount
/// </summary>
public class SipAccountLocalServiceAdapter : ISipAccountLocalService
{
    /// <summary>
    /// The sole backing store for every operation; the adapter neither caches accounts nor keeps
    /// copies of them.
    /// </summary>
    private readonly ISipAccountService _sharedService;

    /// <summary>
    /// Raised from the shared service's matching events, not from this class's own create, update
    /// or delete methods.
    /// </summary>
    public event EventHandler<AccountChangedEventArgs>? AccountAdded;
    public event EventHandler<AccountChangedEventArgs>? AccountUpdated;
    public event EventHandler<AccountChangedEventArgs>? AccountDeleted;
    /// <summary>
    /// Has no shared-service counterpart; only SetDefaultAccountAsync raises it.
    /// </summary>
    public event EventHandler<AccountChangedEventArgs>? DefaultAccountChanged;

    public SipAccountLocalServiceAdapter(ISipAccountService sharedService)
    {
        // Each handler below converts the shared account and re-raises it with this adapter as
        // sender, so subscribers only ever see AccountBase instances.
        _sharedService = sharedService;

        // Forward events from shared service
        _sharedService.AccountAdded += (s, e) =>
            AccountAdded?.Invoke(this, new AccountChangedEventArgs(ConvertToAccountBase(e.Account), AccountChangeType.Added));

        _sharedService.AccountUpdated += (s, e) =>
            AccountUpdated?.Invoke(this, new AccountChangedEventArgs(ConvertToAccountBase(e.Account), AccountChangeType.Updated));

        _sharedService.AccountDeleted += (s, e) =>
            AccountDeleted?.Invoke(this, new AccountChangedEventArgs(ConvertToAccountBase(e.Account), AccountChangeType.Deleted));
    }

    public async Task<List<AccountBase>> GetAllAccountsAsync()
    {
        var accounts = await _sharedService.GetAccountsAsync();
        // Each record becomes a fresh mobile object, so changing a returned account does not
        // change stored data until it is passed to UpdateAccountAsync.
        return accounts.Select(ConvertToAccountBase).ToList();
    }

    public async Task<AccountBase?> GetAccountAsync(Guid id)
    {
        var account = await _sharedService.GetAccountAsync(id);
        return account != null ? ConvertToAccountBase(account) : null;
    }

    public async Task<AccountBase> CreateAccountAsync(AccountBase account)
    {
        // Converting first applies the mobile-to-shared mapping, such as deriving
        // UseSecureTransport from the transport and taking the port from ProxyPort. Only the
        // fields copied into the request below reach the service.
        var sipAccount = ConvertToSipAccount(account);
        var request = new CreateSipAccountRequest
        {
            AccountName = sipAccount.AccountName,
            Username = sipAccount.Username,
            Password = sipAccount.Password,
            Domain = sipAccount.Domain,
            OutboundDisplayName = sipAccount.OutboundDisplayName,
            ProxyPort = sipAccount.Port,
            UseSecureTransport = sipAccount.UseSecureTransport,
            IsDefault = sipAccount.IsDefault
        };

        var result = await _sharedService.CreateAccountAsync(request);
        // The returned account is built from the service's result, so its Id and stored values
        // come from the service, not from the argument.
        return ConvertToAccountBase(result);
    }

    public async Task<AccountBase> UpdateAccountAsync(AccountBase account)
    {
        // The request carries only name, display name, enabled and default flags, so domain, port,
        // transport and username are not sent by this method.
        var request = new UpdateSipAccountRequest
        {
            AccountName = account.AccountName,
            OutboundDisplayName = account.DisplayName,
            IsEnabled = account.IsEnabled,
            IsDefault = account.IsDefault
        };

        // Only update password if this is a SipCredentialsAccount
        if (account is SipCredentialsAccount sipCredentials)
        {
            // An OAuthAccount leaves Password unset on the request.
            request.Password = sipCredentials.Password;
        }

        var result = await _sharedService.UpdateAccountAsync(account.Id, request);
        return ConvertToAccountBase(result);
    }

    public async Task<bool> DeleteAccountAsync(Guid id)
    {
        return await _sharedService.DeleteAccountAsync(id);
    }

    public async Task<AccountBase?> GetDefaultAccountAsync()
    {
        var accounts = await _sharedService.GetAccountsAsync();
        // Takes the first flagged account in the order the service returns them; gives null when
        // none is flagged.
        var defaultAccount = accounts.FirstOrDefault(a => a.IsDefault);
        return defaultAccount != null ? ConvertToAccountBase(defaultAccount) : null;
    }

    public async Task<bool> SetDefaultAccountAsync(Guid id)
    {
        // The event fires only when the service reports success and the account can be read back
        // afterward; a failed set or a missing account raises nothing.
        var result = await _sharedService.SetDefaultAccountAsync(id);
        if (result)
        {
            var account = await _sharedService.GetAccountAsync(id);
            if (account != null)
            {
                DefaultAccountChanged?.Invoke(this, new AccountChangedEventArgs(ConvertToAccountBase(account), AccountChangeType.DefaultChanged));
            }
        }
        return result;
    }

    public async Task<int> GetAccountCountAsync()
    {
        // Loads the full account list just to count it.
        var accounts = await _sharedService.GetAccountsAsync();
        return accounts.Count;
    }

    public async Task<bool> ValidateAccountAsync(AccountBase account)
    {
        // Basic validation
        if (string.IsNullOrWhiteSpace(account.AccountName) || string.IsNullOrWhiteSpace(account.Domain))
            return false;

        // For SIP Credentials, require username and password
        if (account is SipCredentialsAccount sipCredentials)
        {
            return !string.IsNullOrWhiteSpace(sipCredentials.Username) &&
                   !string.IsNullOrWhiteSpace(sipCredentials.Password);
        }

        // For OAuth accounts, require Client ID and authority
        if (account is OAuthAccount oauth)
        {
            return !string.IsNullOrWhiteSpace(oauth.ClientId) &&
                   !string.IsNullOrWhiteSpace(oauth.Authority);
        }

        return false;
    }

    public async Task<List<SipCredentialsAccount>> GetSipAccountsAsync()
    {
        var accounts = await _sharedService.GetAccountsAsync();
        // The cast holds because ConvertToAccountBase builds a SipCredentialsAccount for exactly
        // this account type.
        return accounts.Where(a => a.AccountType == DataModels.Enums.SipAccountType.SipCredentials)
                     .Select(a => (SipCredentialsAccount)ConvertToAccountBase((SipAccount)a))
                     .ToList();
    }

    public async Task<List<OAuthAccount>> GetOAuthAccountsAsync()
    {
        var accounts = await _sharedService.GetAccountsAsync();
        // ConvertToAccountBase creates an OAuthAccount for every type other than SipCredentials,
        // so the cast holds for OAuth.
        return accounts.Where(a => a.AccountType == DataModels.Enums.SipAccountType.OAuth)
                     .Select(a => (OAuthAccount)ConvertToAccountBase((SipAccount)a))
                     .ToList();
    }

    public async Task<string?> GetAccountPasswordAsync(Guid accountId)
    {
        var account = await _sharedService.GetAccountAsync(accountId);
        // Read straight from the shared record with no conversion; null when the account does not
        // exist.
        return account?.Password;
    }

    public async Task SetAccountPasswordAsync(Guid accountId, string password)
    {
        // Only Password is set on the request, and the service's result is discarded.
        var request = new UpdateSipAccountRequest { Password = password };
        await _sharedService.UpdateAccountAsync(accountId, request);
    }

    public async Task<string?> GetOAuthTokenAsync(Guid accountId, string tokenType = "access")
    {
        var account = await _sharedService.GetAccountAsync(accountId);
        if (account == null) return null;

        // Matching ignores case, so "Refresh" selects the refresh token; any other type name
        // yields null.
        return tokenType.ToLower() switch
        {
            "access" => account.OAuthAccessToken,
            "refresh" => account.OAuthRefreshToken,
            _ => null
        };
    }

    public async Task SetOAuthTokenAsync(Guid accountId, string token, string tokenType = "access")
    {
        await Task.CompletedTask;
    }

    #region Conversion Methods

    private static AccountBase ConvertToAccountBase(SipAccount sipAccount)
    {
        AccountBase account;

        // Only the SipCredentials type yields a SipCredentialsAccount; every other type, including
        // unrecognised ones, becomes an OAuthAccount.
        if (sipAccount.AccountType == DataModels.Enums.SipAccountType.SipCredentials)
        {
            account = new SipCredentialsAccount
            {
                Username = sipAccount.Username,
                Password = sipAccount.Password,
                AuthUsername = sipAccount.Username
            };
        }
        else
        {
            var oauthAccount = new OAuthAccount();
            // OAuth-specific properties set separately
            account = oauthAccount;
        }

        // Set common properties
        account.Id = sipAccount.Id;
        account.AccountName = sipAccount.AccountName;
        account.Domain = sipAccount.Domain;
        // Falls back to the account name when no outbound display name is stored, so a null name
        // on one side becomes the account name after a round trip.
        account.DisplayName = sipAccount.OutboundDisplayName ?? sipAccount.AccountName;
        // Registrar and proxy both take the single domain and port of the shared record;
        // ConvertToSipAccount reads the port back from ProxyPort.
        account.RegistrarServer = sipAccount.Domain;
        account.RegistrarPort = sipAccount.Port;
        account.ProxyServer = sipAccount.Domain;
        account.ProxyPort = sipAccount.Port;
        account.Transport = ConvertTransport(sipAccount.Transport);
        account.StunServer = string.Empty; // Not in SipAccount model
        account.EnableIce = true; // Default for mobile
        account.RegisterOnStartup = sipAccount.IsEnabled;
        account.IsDefault = sipAccount.IsDefault;
        account.IsEnabled = sipAccount.IsEnabled;
        account.LastRegistered = sipAccount.LastRegistered;

        // Keepalive / OPTIONS properties
        account.IsOnNet = sipAccount.IsOnNet;
        account.LastNetCheckAtUtc = sipAccount.LastNetCheckAtUtc;
        // Copies the gateways into a new list, or uses an empty one when the record has none, so
        // callers never receive null here.
        account.PushGateways = sipAccount.PushGateways?.ToList() ?? [];

        // Set OAuth defaults for OAuth accounts
        if (account is OAuthAccount oauthDefaults)
        {
            // These fixed values overwrite any OAuth settings on every conversion, because the
            // shared record stores none of them.
            oauthDefaults.ClientId = "mobile-app";
            oauthDefaults.Authority = "https://auth.voiceprovider.example";
            oauthDefaults.ApiBaseUrl = "https://api.voiceprovider.example";
            oauthDefaults.Scopes = ["openid", "profile", "email", "sip.access"];
        }

        return account;
    }

    private static SipAccount ConvertToSipAccount(AccountBase accountBase)
    {
        // The account type follows the mobile class: SipCredentialsAccount maps to SipCredentials,
        // and everything else maps to OAuth.
        var sipAccount = new SipAccount
        {
            Id = accountBase.Id,
            AccountName = accountBase.AccountName,
            Domain = accountBase.Domain,
            OutboundDisplayName = accountBase.DisplayName,
            Port = accountBase.ProxyPort,
            Transport = ConvertTransportReverse(accountBase.Transport),
            UseSecureTransport = accountBase.Transport == SipTransport.TLS,
            IsEnabled = accountBase.IsEnabled,
            IsDefault = accountBase.IsDefault,
            LastRegistered = accountBase.LastRegistered,
            AccountType = accountBase is SipCredentialsAccount
                ? DataModels.Enums.SipAccountType.SipCredentials
                : DataModels.Enums.SipAccountType.OAuth
        };

        // Username and Password are copied only for credential accounts; OAuth accounts leave them
        // at the SipAccount defaults.
        if (accountBase is SipCredentialsAccount credentials)
        {
            sipAccount.Username = credentials.Username;
            sipAccount.Password = credentials.Password;
        }

        return sipAccount;
    }

    /// <summary>
    /// Any protocol value outside the five listed falls back to UDP.
    /// </summary>
    private static Softphone.Shared.Models.Accounts.SipTransport ConvertTransport(DataModels.Enums.SipTransportProtocol transport)
    {
        return transport switch
        {
            DataModels.Enums.SipTransportProtocol.Udp => Softphone.Shared.Models.Accounts.SipTransport.UDP,
            DataModels.Enums.SipTransportProtocol.Tcp => Softphone.Shared.Models.Accounts.SipTransport.TCP,
            DataModels.Enums.SipTransportProtocol.Tls => Softphone.Shared.Models.Accounts.SipTransport.TLS,
            DataModels.Enums.SipTransportProtocol.Ws => Softphone.Shared.Models.Accounts.SipTransport.WS,
            DataModels.Enums.SipTransportProtocol.Wss => Softphone.Shared.Models.Accounts.SipTransport.WSS,
            _ => Softphone.Shared.Models.Accounts.SipTransport.UDP
        };
    }

    /// <summary>
    /// The reverse mapping likewise sends any unlisted transport to Udp. UseSecureTransport in
    /// ConvertToSipAccount is true only for TLS, so WSS maps to false there.
    /// </summary>
    private static DataModels.Enums.SipTransportProtocol ConvertTransportReverse(Softphone.Shared.Models.Accounts.SipTransport transport)
    {
        return transport switch
        {
            Softphone.Shared.Models.Accounts.SipTransport.UDP => DataModels.Enums.SipTransportProtocol.Udp,
            Softphone.Shared.Models.Accounts.SipTransport.TCP => DataModels.Enums.SipTransportProtocol.Tcp,
            Softphone.Shared.Models.Accounts.SipTransport.TLS => DataModels.Enums.SipTransportProtocol.Tls,
            Softphone.Shared.Models.Accounts.SipTransport.WS => DataModels.Enums.SipTransportProtocol.Ws,
            Softphone.Shared.Models.Accounts.SipTransport.WSS => DataModels.Enums.SipTransportProtocol.Wss,
            _ => DataModels.Enums.SipTransportProtocol.Udp
        };
    }

    #endregion
}
