using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace DataModels.Migrations.Permanent
{
    /// <inheritdoc />
    [DbContext(typeof(DataModels.DbContext.SqlDbContext))]
    [Migration("20260726061011_RetailIapReceiptsClaimsAndBrandConfig")]
    public partial class RetailIapReceiptsClaimsAndBrandConfig : Migration
    {
    }
}
