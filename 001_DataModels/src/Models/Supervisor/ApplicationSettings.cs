using System.Text.Json.Serialization;

namespace DataModels.Models.Supervisor;

/// <summary>
/// Base of the per-application settings a supervisor device runs with
/// </summary>
public abstract class ApplicationSettings
{
}

/// <summary>
/// Serial link profile of an alarm panel
/// </summary>
public class AlarmPanelSerialProfile
{
}

/// <summary>
/// Profile of one monitored pin input
/// </summary>
public class PinInputProfile
{
}

/// <summary>
/// BLE beacon settings
/// </summary>
public class BleBeaconSettings
{
}

/// <summary>
/// Profile of one RS485 fridge temperature logger
/// </summary>
public class FridgeRS485Profile
{
}
