using Softphone.Shared.Models.Crm;

namespace Softphone.Shared.Services.Interfaces;

/// <summary>
/// Interface for CRM integration operations
/// </summary>
public interface ICrmService
{
    /// <summary>
    /// Gets the CRM connection status for an extension
    /// </summary>
    Task<CrmStatus> GetCrmStatusAsync(Guid extensionId);

    /// <summary>
    /// Connects to a CRM provider for an extension
    /// </summary>
    Task ConnectToCrmAsync(Guid extensionId, string provider);

    /// <summary>
    /// Disconnects from the CRM provider for an extension
    /// </summary>
    Task DisconnectFromCrmAsync(Guid extensionId);

    /// <summary>
    /// Tests the CRM connection for an extension
    /// </summary>
    Task<bool> TestConnectionAsync(Guid extensionId);

    /// <summary>
    /// Searches for contacts in the CRM by phone number
    /// </summary>
    Task<List<CrmContact>> SearchContactsByPhoneAsync(Guid extensionId, string phoneNumber);

    /// <summary>
    /// Searches for contacts by name or other criteria
    /// </summary>
    Task<List<CrmContact>> SearchContactsAsync(Guid extensionId, string searchTerm);

    /// <summary>
    /// Logs a call activity to the CRM
    /// </summary>
    Task<string> LogCallActivityAsync(Guid extensionId, CallActivityRequest request);
}
