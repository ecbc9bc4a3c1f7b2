namespace Softphone.Shared.Models.Crm;

/// <summary>CRM connection state of an extension (GET /api/crm/status).</summary>
public class CrmStatus
{
    public bool IsConnected { get; set; }
    public string? Provider { get; set; }
    public string? CrmUserEmail { get; set; }
    public DateTime? ConnectedAt { get; set; }
}

/// <summary>The CRM provider's sign-in page to open in the browser.</summary>
public class OAuthUrlResponse
{
    public string AuthUrl { get; set; } = string.Empty;
}

/// <summary>A CRM contact found for a caller; <see cref="CrmUrl"/> opens it in the CRM.</summary>
public class CrmContact
{
    public string DisplayName { get; set; } = string.Empty;
    public string? CrmUrl { get; set; }
}

/// <summary>A call to log as an activity in the connected CRM.</summary>
public class CallActivityRequest
{
}
