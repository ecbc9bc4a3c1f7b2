namespace DataModels.DTOs.Supervisor;

public enum ZoneState
{
    /// <summary>
    /// Unknown is 0 and is the default. The later members number by position.
    /// </summary>
    Unknown = 0,

    /// <summary>Closed, and healthy.</summary>
    Sealed,

    /// <summary>The comms path reports the zone open - armed, this is an alarm.</summary>
    Open,

    Tamper,
    Inhibit,
    Fault
}
