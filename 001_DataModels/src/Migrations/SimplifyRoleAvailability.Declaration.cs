using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace DataModels.Migrations
{
    /// <summary>
    /// Simplifies role availability configuration.
    /// </summary>
    public partial class SimplifyRoleAvailability : Migration
    {
    }
}
