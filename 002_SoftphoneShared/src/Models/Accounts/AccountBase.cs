namespace Softphone.Shared.Models.Accounts
{
    /// <summary>
    /// Account type enumeration.
    /// </summary>
    public enum AccountType
    {
        /// <summary>
        /// Traditional SIP account with username/password.
        /// </summary>
        SipCredentials = 0,

        /// <summary>
        /// OAuth-based account.
        /// </summary>
        OAuth = 1,

        /// <summary>
        /// Hybrid account with both SIP credentials and OAuth.
        /// </summary>
        Hybrid = 2
    }

    /// <summary>
    /// SIP transport protocol type.
    /// </summary>
    public enum SipTransport
    {
        /// <summary>
        /// UDP transport (connectionless, fast, no guarantee of delivery).
        /// </summary>
        UDP = 0,

        /// <summary>
        /// TCP transport (connection-oriented, reliable, ordered delivery).
        /// </summary>
        TCP = 1,

        /// <summary>
        /// TLS transport (encrypted TCP connection).
        /// </summary>
        TLS = 2,

        /// <summary>
        /// WebSocket transport (works through firewalls).
        /// </summary>
        WS = 3,

        /// <summary>
        /// Secure WebSocket transport (encrypted WebSocket).
        /// </summary>
        WSS = 4
    }
}

namespace Softphone.Shared.Models.Accounts
{
    /// <summary>
    /// A locally stored account (mobile account store). The derived type says how it signs in; it
    /// is stored as JSON with a type marker so the list reads back as the same types.
    /// </summary>
    [System.Text.Json.Serialization.JsonPolymorphic(TypeDiscriminatorPropertyName = "$accountType")]
    [System.Text.Json.Serialization.JsonDerivedType(typeof(SipCredentialsAccount), "sip")]
    [System.Text.Json.Serialization.JsonDerivedType(typeof(OAuthAccount), "oauth")]
    public abstract class AccountBase
    {
        public Guid Id { get; set; }
        public string AccountName { get; set; } = string.Empty;
        public string DisplayName { get; set; } = string.Empty;
        public string Domain { get; set; } = string.Empty;
        public string RegistrarServer { get; set; } = string.Empty;
        public int RegistrarPort { get; set; }
        public string ProxyServer { get; set; } = string.Empty;
        public int ProxyPort { get; set; }
        public SipTransport Transport { get; set; }
        public string StunServer { get; set; } = string.Empty;
        public bool EnableIce { get; set; }
        public bool RegisterOnStartup { get; set; }
        public bool IsDefault { get; set; }
        public bool IsEnabled { get; set; }
        public DateTime? LastRegistered { get; set; }
        public DateTime CreatedAt { get; set; }
        public DateTime? ModifiedAt { get; set; }
        public bool? IsOnNet { get; set; }
        public DateTime? LastNetCheckAtUtc { get; set; }
        public List<SipPushGatewayInfo> PushGateways { get; set; } = new();

        public DataModels.Enums.SipRegistrationStatus RegistrationStatus { get; set; }

        public abstract AccountType GetAccountType();

        /// <summary>The user part of the account's address of record.</summary>
        public abstract string GetUsername();

        /// <summary>True when the account holds what it needs to register.</summary>
        public virtual bool IsValid() =>
            !string.IsNullOrWhiteSpace(AccountName) && !string.IsNullOrWhiteSpace(Domain);
    }

    /// <summary>An account that signs in with a SIP username and password.</summary>
    public class SipCredentialsAccount : AccountBase
    {
        public string Username { get; set; } = string.Empty;
        public string Password { get; set; } = string.Empty;
        public string AuthUsername { get; set; } = string.Empty;

        public override AccountType GetAccountType() => AccountType.SipCredentials;

        public override string GetUsername() => Username;

        public override bool IsValid() => base.IsValid() && !string.IsNullOrWhiteSpace(Username);
    }

    /// <summary>An account that signs in through OAuth and gets its SIP password from the API.</summary>
    public class OAuthAccount : AccountBase
    {
        public string ClientId { get; set; } = string.Empty;
        public string Authority { get; set; } = string.Empty;
        public string ApiBaseUrl { get; set; } = string.Empty;
        public List<string> Scopes { get; set; } = new();
        public string? AccessToken { get; set; }
        public string? RefreshToken { get; set; }
        public string? SipPassword { get; set; }

        public override AccountType GetAccountType() => AccountType.OAuth;

        public override string GetUsername() => AccountName;

        public override bool IsValid() =>
            base.IsValid() && !string.IsNullOrWhiteSpace(ClientId) && !string.IsNullOrWhiteSpace(Authority);
    }
}
