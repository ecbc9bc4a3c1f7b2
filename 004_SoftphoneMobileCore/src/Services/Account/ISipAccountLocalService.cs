using Softphone.Shared.Models.Accounts;

namespace Softphone.Mobile.Core.Services.Account;

/// <summary>
/// Locally-cached SIP/OAuth account records — used to populate the connection
/// dropdown, pick which account to dial / accept on, and react to default-changed events.
/// </summary>
public interface ISipAccountLocalService
{
    Task<List<AccountBase>> GetAllAccountsAsync();

    /// <summary>
    /// Returns null when no cached account has this id.
    /// </summary>
    Task<AccountBase?> GetAccountAsync(Guid id);

    Task<AccountBase> CreateAccountAsync(AccountBase account);

    Task<AccountBase> UpdateAccountAsync(AccountBase account);

    Task<bool> DeleteAccountAsync(Guid id);

    /// <summary>
    /// Returns null when no account is marked as default.
    /// </summary>
    Task<AccountBase?> GetDefaultAccountAsync();

    /// <summary>
    /// Changing the default is announced through DefaultAccountChanged, which the connection
    /// dropdown reacts to.
    /// </summary>
    Task<bool> SetDefaultAccountAsync(Guid id);

    Task<int> GetAccountCountAsync();

    Task<bool> ValidateAccountAsync(AccountBase account);

    Task<List<SipCredentialsAccount>> GetSipAccountsAsync();

    Task<List<OAuthAccount>> GetOAuthAccountsAsync();

    /// <summary>
    /// Reads the stored password for a SIP account; null when none is stored for it.
    /// </summary>
    Task<string?> GetAccountPasswordAsync(Guid accountId);

    Task SetAccountPasswordAsync(Guid accountId, string password);

    /// <summary>
    /// The token type defaults to "access", so a refresh token must name its type explicitly to
    /// stay separate.
    /// </summary>
    Task<string?> GetOAuthTokenAsync(Guid accountId, string tokenType = "access");

    /// <summary>
    /// Stores the token under the given type; callers reading it back must pass the same type
    /// string.
    /// </summary>
    Task SetOAuthTokenAsync(Guid accountId, string token, string tokenType = "access");

    event EventHandler<AccountChangedEventArgs> AccountAdded;

    event EventHandler<AccountChangedEventArgs> AccountUpdated;

    event EventHandler<AccountChangedEventArgs> AccountDeleted;

    event EventHandler<AccountChangedEventArgs> DefaultAccountChanged;
}

/// <summary>
/// What happened to an account.
/// </summary>
public enum AccountChangeType
{
    Added,
    Updated,
    Deleted,
    DefaultChanged
}
