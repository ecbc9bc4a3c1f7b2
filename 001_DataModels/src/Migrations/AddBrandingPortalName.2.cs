using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace DataModels.Migrations
{
    /// <inheritdoc />
    [Microsoft.EntityFrameworkCore.Infrastructure.DbContext(typeof(DataModels.DbContext.SqlDbContext))]
    [Migration("20260305103757_AddBrandingPortalName")]
    public partial class AddBrandingPortalName : Migration
    {
    }
}
