namespace DataModels.DTOs.Supervisor;

/// <summary>
/// One entry of a supervisor device's event log.
/// </summary>
public sealed record EventDto;
