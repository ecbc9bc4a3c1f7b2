namespace DataModels.DTOs.Supervisor;

/// <summary>
/// A panel's armed state, carried OPAQUELY by the appliance: it reports what the
/// panel and its comms path say and makes no alarm/restore decisions of its own.
/// <see cref="Alarm"/> here means "the panel reported alarm", nothing more.
/// </summary>
public enum PanelState
{
    /// <summary>
    /// Unknown is 0 and is the default. The later members number by position.
    /// </summary>
    Unknown = 0,
    Unset,
    Set,
    PartSet,
    EntryDelay,
    ExitDelay,
    Alarm,
    Fault
}
