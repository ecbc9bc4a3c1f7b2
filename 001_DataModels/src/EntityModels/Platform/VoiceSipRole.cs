using DataModels.Enums;

namespace DataModels.EntityModels.Platform;

/// <summary>
/// SIP signalling role.
/// </summary>
public class VoiceSipRole : ServerRole
{
}
