namespace DataModels.Enums;

/// <summary>
/// SIP registration status as reported by servers.
/// </summary>
public enum SipRegistrationStatus
{
    /// <summary>Not registered</summary>
    Unregistered,
    
    /// <summary>Registration in progress</summary>
    Registering,
    
    /// <summary>Successfully registered</summary>
    Registered,
    
    /// <summary>Registration failed</summary>
    Failed,
    
    /// <summary>Registration expired</summary>
    Expired,
    
    /// <summary>Unregistration in progress</summary>
    Unregistering
}
