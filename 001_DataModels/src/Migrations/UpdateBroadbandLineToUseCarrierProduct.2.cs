#nullable disable

using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace DataModels.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(DataModels.DbContext.SqlDbContext))]
    [Migration("20260227161151_UpdateBroadbandLineToUseCarrierProduct")]
    public partial class UpdateBroadbandLineToUseCarrierProduct : Migration
    {
    }
}
