namespace DataModels.Enums;

/// <summary>
/// Visual state for UI presence indicators.
/// Separate from Status for flexible UI representation.
/// </summary>
public enum SipRegistrationVisualState
{
    /// <summary>Working normally - show green</summary>
    Ok,
    
    /// <summary>Transitional state - show yellow/orange</summary>
    Connecting,
    
    /// <summary>Has issues - show red</summary>
    Problem,
    
    /// <summary>Intentionally unregistered - show grey</summary>
    Idle
}
