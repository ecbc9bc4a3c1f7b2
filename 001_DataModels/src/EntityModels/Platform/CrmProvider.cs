namespace DataModels.EntityModels.Platform;

/// <summary>
/// Identifies which CRM platform an integration targets. Renaming a member is
/// a breaking save-format/API change.
/// </summary>
public enum CrmProvider
{
    /// <summary>
    /// Starts at 1, so 0 is not a valid provider.
    /// </summary>
    HubSpot = 1,
    Zoho = 2,
    Salesforce = 3,
}
