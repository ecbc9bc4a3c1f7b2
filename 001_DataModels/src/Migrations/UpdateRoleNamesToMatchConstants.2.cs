using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace DataModels.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(DataModels.DbContext.SqlDbContext))]
    [Migration("20251128143848_UpdateRoleNamesToMatchConstants")]
    public partial class UpdateRoleNamesToMatchConstants : Migration
    {
    }
}
