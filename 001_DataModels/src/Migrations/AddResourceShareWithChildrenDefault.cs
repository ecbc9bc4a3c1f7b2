using DataModels.DbContext;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace DataModels.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(SqlDbContext))]
    [Migration("20260517171321_AddResourceShareWithChildrenDefault")]
    public partial class AddResourceShareWithChildrenDefault : Migration
    {
    }
}
