using DataModels.DbContext;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace DataModels.Migrations
{
    /// <inheritdoc />
    [DbContextAttribute(typeof(SqlDbContext))]
    [Migration("20260222120742_SimProductsAndOrderItemsWithAccessRestrictionUpdates")]
    public partial class SimProductsAndOrderItemsWithAccessRestrictionUpdates : Migration
    {
    }
}
