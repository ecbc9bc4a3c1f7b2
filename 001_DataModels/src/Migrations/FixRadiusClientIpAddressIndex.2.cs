using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace DataModels.Migrations
{
    /// <inheritdoc />
    [Microsoft.EntityFrameworkCore.Infrastructure.DbContext(typeof(DataModels.DbContext.SqlDbContext))]
    [Migration("20260420184852_FixRadiusClientIpAddressIndex")]
    public partial class FixRadiusClientIpAddressIndex : Migration
    {
    }
}
