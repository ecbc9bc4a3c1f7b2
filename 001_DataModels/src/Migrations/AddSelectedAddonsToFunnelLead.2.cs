using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace DataModels.Migrations
{
    /// <inheritdoc />
    [Microsoft.EntityFrameworkCore.Infrastructure.DbContextAttribute(typeof(DataModels.DbContext.SqlDbContext))]
    [Migration("20260714103310_AddSelectedAddonsToFunnelLead")]
    public partial class AddSelectedAddonsToFunnelLead : Migration
    {
    }
}
