using DataModels.DbContext;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace DataModels.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(SqlDbContext))]
    [Migration("20260301091636_AddParentOrderIdAndAddonCategory")]
    public partial class AddParentOrderIdAndAddonCategory : Migration
    {
    }
}
