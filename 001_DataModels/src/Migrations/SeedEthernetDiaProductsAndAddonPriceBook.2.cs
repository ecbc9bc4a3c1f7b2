using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace DataModels.Migrations
{
    /// <inheritdoc />
    [Microsoft.EntityFrameworkCore.Infrastructure.DbContextAttribute(typeof(DataModels.DbContext.SqlDbContext))]
    [Migration("20260318120848_SeedEthernetDiaProductsAndAddonPriceBook")]
    public partial class SeedEthernetDiaProductsAndAddonPriceBook : Migration
    {
    }
}
