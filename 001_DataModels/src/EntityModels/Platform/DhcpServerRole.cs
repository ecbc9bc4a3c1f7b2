using DataModels.Enums;

namespace DataModels.EntityModels.Platform;

public class DhcpServerRole : ServerRole
{
}
