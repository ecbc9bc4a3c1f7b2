using DataModels.Enums;

namespace DataModels.EntityModels.Platform;

/// <summary>
/// DHCP server role.
/// </summary>
public class DhcpServerRole : ServerRole
{
}
