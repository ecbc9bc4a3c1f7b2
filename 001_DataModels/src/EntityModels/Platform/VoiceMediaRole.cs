using DataModels.Enums;

namespace DataModels.EntityModels.Platform;

/// <summary>
/// Media role.
/// </summary>
public class VoiceMediaRole : ServerRole
{
}
