namespace DataModels.ApiModels.SoftPhone;

/// <summary>
/// Call direction
/// </summary>
public enum CallDirection
{
    /// <summary>Inbound call from external party</summary>
    Inbound = 0,
    /// <summary>Outbound call to external party</summary>
    Outbound = 1
}
