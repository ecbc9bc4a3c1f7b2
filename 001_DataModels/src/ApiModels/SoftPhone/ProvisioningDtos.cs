/*
 * Bodies for redeeming a provisioning token: an info answer with validity flags and metadata, the
 * device details sent to redeem, and the redeem answer that carries SIP credentials when it has
 * them.
 */
namespace DataModels.ApiModels.SoftPhone;

/// <summary>What the API says about a provisioning token before it is redeemed.</summary>
public class ProvisioningTokenInfoResponse
{
    public bool Valid { get; set; }
    public bool Expired { get; set; }
    public bool AlreadyRedeemed { get; set; }
    /// <summary>
    /// Starts as a new empty metadata object, so it is not null unless set so.
    /// </summary>
    public ProvisioningTokenMetadata Metadata { get; set; } = new();
}

public class ProvisioningTokenMetadata
{
    public string? AccountName { get; set; }
    public string? CallingPointType { get; set; }
    public string? Server { get; set; }
}

public class RedeemProvisioningTokenRequest
{
    public string ClientId { get; set; } = string.Empty;
    public string DeviceId { get; set; } = string.Empty;
    public string Platform { get; set; } = string.Empty;
    public string AppVersion { get; set; } = string.Empty;
}

public class RedeemProvisioningTokenResponse
{
    public bool Success { get; set; }
    public string? Error { get; set; }
    /// <summary>
    /// Nullable; Success, Error and Account are separate fields, and nothing here ties them
    /// together.
    /// </summary>
    public ProvisionedAccountCredentials? Account { get; set; }
}

/// <summary>The SIP credentials a redeemed provisioning token gives.</summary>
public class ProvisionedAccountCredentials
{
    public string? AccountName { get; set; }
    public string DisplayName { get; set; } = string.Empty;
    public string Username { get; set; } = string.Empty;
    public string Password { get; set; } = string.Empty;
    public string? Domain { get; set; }
    public string? Server { get; set; }
    /// <summary>
    /// An int left unset is 0.
    /// </summary>
    public int Port { get; set; }
}
