namespace DataModels.EntityModels.Platform;

/// <summary>
/// The state of one CallingPoint's CRM sync toggle (CallingPointCrmSync) - distinct
/// from CallVoicemailIntegrationTrace.SyncStatus, which tracks the per-CRM outcome for a single voicemail.
/// </summary>
public enum CrmSyncStatus
{
    /// <summary>
    /// Pending is 0, so a new sync reads as Pending until it is updated.
    /// </summary>
    Pending = 0,
    Success = 1,
    Failed = 2,
    Retrying = 3,
}
