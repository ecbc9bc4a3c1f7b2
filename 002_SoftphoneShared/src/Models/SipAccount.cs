/*
 * A mutable SIP account that holds three kinds of data: configuration and credentials, transient
 * registration and domain-lookup state, and per-line media and message-waiting settings.
 * CanMakeCalls and RegistrationVisualState are computed from IsEnabled and RegistrationStatus, so
 * setting RegistrationStatus alone changes what the UI shows. FromDto builds an instance from the
 * server DTO and copies configuration fields only.
 */
using DataModels.ApiModels.SoftPhone;
using DataModels.Enums;

namespace Softphone.Shared.Models;

/// <summary>
/// A SIP account as the app stores it locally (JSON in app storage) and hands to the SIP engine.
/// Registration fields are transient; the load path resets them at start-up.
/// </summary>
public class SipAccount
{
    public Guid Id { get; set; }
    public string AccountName { get; set; } = string.Empty;
    public string Username { get; set; } = string.Empty;
    public string Password { get; set; } = string.Empty;
    public string Domain { get; set; } = string.Empty;
    /// <summary>
    /// New instances default to port 443, WSS and secure transport. FromDto overwrites Port and
    /// UseSecureTransport but leaves Transport at Wss.
    /// </summary>
    public int Port { get; set; } = 443;
    public SipTransportProtocol Transport { get; set; } = SipTransportProtocol.Wss;
    public bool UseSecureTransport { get; set; } = true;
    public string? OutboundDisplayName { get; set; }
    public bool IsEnabled { get; set; } = true;
    public bool IsDefault { get; set; }
    public SipAccountType AccountType { get; set; } = SipAccountType.SipCredentials;
    public Guid? IdentityId { get; set; }

    public string? OAuthAccessToken { get; set; }
    public string? OAuthRefreshToken { get; set; }

    // Registration state
    public SipRegistrationStatus RegistrationStatus { get; set; } = SipRegistrationStatus.Unregistered;
    public string? RegistrationError { get; set; }
    public string? LastError { get; set; }
    public DateTime? LastRegistered { get; set; }
    /// <summary>
    /// These timestamps are nullable and stay null until set from outside; the model computes
    /// nothing from them.
    /// </summary>
    public DateTime? LastRegistrationAttempt { get; set; }
    public DateTime? RegistrationExpiry { get; set; }
    public int RegistrationRetryCount { get; set; }

    // Net status from the domain lookup
    public bool? IsOnNet { get; set; }
    public DateTime? LastNetCheckAtUtc { get; set; }
    /// <summary>
    /// Both lists start empty rather than null, so callers can enumerate them before any lookup has
    /// run; FromDto leaves them empty.
    /// </summary>
    public List<SipServerEndpointInfo> Endpoints { get; set; } = new();
    public List<SipPushGatewayInfo> PushGateways { get; set; } = new();
    public string? SelectedPushGatewayRegion { get; set; }
    public SipMediaServicesInfo? MediaServices { get; set; }

    // Per-line media settings
    public CodecPreferences? CodecPreferences { get; set; } = CodecPreferences.Default();
    public DtmfMode DtmfMode { get; set; } = DtmfMode.Auto;

    // Message waiting (MWI)
    public int MwiNewCount { get; set; }
    public int MwiOldCount { get; set; }
    /// <summary>
    /// The three message-waiting counters start at zero and are plain values; nothing in this class
    /// derives them from one another.
    /// </summary>
    public int MwiAcknowledgedCount { get; set; }
    public DateTime? MwiLastNotifyAtUtc { get; set; }
    public bool MwiSubscribeEnabled { get; set; } = true;
    public string? MwiSubscribeUriOverride { get; set; }
    public string? VoicemailShortcode { get; set; }

    /// <summary>An account places calls only while it is enabled and registered.</summary>
    public bool CanMakeCalls => IsEnabled && RegistrationStatus == SipRegistrationStatus.Registered;

    /// <summary>The colour state the UI shows for <see cref="RegistrationStatus"/>.</summary>
    public SipRegistrationVisualState RegistrationVisualState => RegistrationStatus switch
    {
        SipRegistrationStatus.Registered => SipRegistrationVisualState.Ok,
        SipRegistrationStatus.Registering or SipRegistrationStatus.Unregistering => SipRegistrationVisualState.Connecting,
        SipRegistrationStatus.Failed or SipRegistrationStatus.Expired => SipRegistrationVisualState.Problem,
        _ => SipRegistrationVisualState.Idle
    };

    /// <summary>
    /// Maps the DTO's ProxyPort to Port. Password, Transport, AccountType, the OAuth tokens, codec
    /// and DTMF settings, and every registration, lookup and message-waiting field keep their
    /// defaults. As a result, an account built here has an empty password and starts Unregistered.
    /// </summary>
    public static SipAccount FromDto(SipAccountDto dto) => new()
    {
        Id = dto.Id,
        AccountName = dto.AccountName,
        Username = dto.Username,
        Domain = dto.Domain,
        Port = dto.ProxyPort,
        UseSecureTransport = dto.UseSecureTransport,
        OutboundDisplayName = dto.OutboundDisplayName,
        IsEnabled = dto.IsEnabled,
        IsDefault = dto.IsDefault,
        IdentityId = dto.IdentityId
    };
}
