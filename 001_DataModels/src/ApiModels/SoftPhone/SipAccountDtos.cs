/*
 * SIP account bodies of the softphone API: the account as returned, a create request, a partial
 * update request, and a registration request and reply. The returned account has no Password or
 * ProxyServer field, while the create request carries both.
 */
namespace DataModels.ApiModels.SoftPhone;

/// <summary>A SIP account as the softphone API returns it.</summary>
public class SipAccountDto
{
    public Guid Id { get; set; }
    public string AccountName { get; set; } = string.Empty;
    public string Username { get; set; } = string.Empty;
    public string Domain { get; set; } = string.Empty;
    public int ProxyPort { get; set; }
    public bool UseSecureTransport { get; set; }
    public string? OutboundDisplayName { get; set; }
    public bool IsEnabled { get; set; }
    public bool IsDefault { get; set; }
    public Guid? IdentityId { get; set; }
}

public class CreateSipAccountRequest
{
    public string AccountName { get; set; } = string.Empty;
    public string? OutboundDisplayName { get; set; }
    public string Username { get; set; } = string.Empty;
    public string Password { get; set; } = string.Empty;
    public string Domain { get; set; } = string.Empty;
    /// <summary>
    /// Nullable, unlike Domain; ProxyPort is a plain int, 0 when unset.
    /// </summary>
    public string? ProxyServer { get; set; }
    public int ProxyPort { get; set; }
    public bool UseSecureTransport { get; set; }
    public bool IsDefault { get; set; }
    public Guid? IdentityId { get; set; }
}

/// <summary>Fields left null are not changed.</summary>
public class UpdateSipAccountRequest
{
    public string? AccountName { get; set; }
    public string? OutboundDisplayName { get; set; }
    public string? Password { get; set; }
    /// <summary>
    /// Nullable bools let an update tell false apart from leaving the value unchanged.
    /// </summary>
    public bool? IsEnabled { get; set; }
    public bool? IsDefault { get; set; }
}

public class SipRegistrationRequest
{
    public Guid AccountId { get; set; }
    /// <summary>
    /// DeviceToken, Platform and AppVersion are optional; only AccountId is non-nullable.
    /// </summary>
    public string? DeviceToken { get; set; }
    public string? Platform { get; set; }
    public string? AppVersion { get; set; }
}

public class SipRegistrationResponse
{
    public bool Success { get; set; }
    public string? Message { get; set; }
    /// <summary>
    /// Null when the reply gives no expiry.
    /// </summary>
    public DateTime? ExpiresAt { get; set; }
}

public class SipRegistrationStatusDto
{
}
