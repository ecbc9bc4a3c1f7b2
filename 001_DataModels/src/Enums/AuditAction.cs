/*
 * Audit actions numbered 1 to 8, each with a Description equal to its name; zero matches no
 * member.
 */
using System.ComponentModel;

namespace DataModels.Enums;

public enum AuditAction
{
    [Description("Create")]
    Create = 1,

    [Description("Update")]
    Update = 2,

    [Description("Delete")]
    Delete = 3,

    [Description("Access")]
    Access = 4,

    [Description("Login")]
    Login = 5,

    [Description("Logout")]
    Logout = 6,

    [Description("Export")]
    Export = 7,

    [Description("Import")]
    Import = 8
}
