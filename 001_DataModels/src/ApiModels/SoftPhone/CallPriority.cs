namespace DataModels.ApiModels.SoftPhone;

/// <summary>
/// Call priority levels
/// </summary>
public enum CallPriority
{
    /// <summary>Low priority call</summary>
    Low = 0,
    /// <summary>Normal priority</summary>
    Normal = 1,
    /// <summary>High priority</summary>
    High = 2,
    /// <summary>Urgent priority</summary>
    Urgent = 3
}
