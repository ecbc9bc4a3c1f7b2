namespace Softphone.Desktop.Services.Interfaces;

/// <summary>
/// A dial request received by the click-to-dial listener: the number to call and what the sender
/// knows about the contact.
/// </summary>
public class DialRequestEventArgs : EventArgs
{
    public string PhoneNumber { get; set; } = string.Empty;

    public string? ContactName { get; set; }

    public string? ContactEmail { get; set; }

    public string? CompanyName { get; set; }

    public string? Notes { get; set; }

    /// <summary>Any other fields the request carried, by name.</summary>
    public Dictionary<string, string>? CustomFields { get; set; }
}
