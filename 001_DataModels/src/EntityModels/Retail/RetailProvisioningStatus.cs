namespace DataModels.EntityModels.Retail;

public enum RetailProvisioningStatus
{
    /// <summary>
    /// AwaitingEmailVerification is 0, so a fresh record starts there.
    /// </summary>
    AwaitingEmailVerification = 0,
    NotStarted = 1,
    Pending = 2,
    InProgress = 3,
    Completed = 4,
    Failed = 5,

    /// <summary>
    /// Transient: the submitter hit a rate limit or another transient failure
    /// upstream and is backing off to retry rather than having permanently
    /// failed. Distinct from Failed (permanent).
    /// </summary>
    Retrying = 6,
}
