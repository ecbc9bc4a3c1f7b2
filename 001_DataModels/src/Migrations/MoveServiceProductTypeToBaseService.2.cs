using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace DataModels.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(DataModels.DbContext.SqlDbContext))]
    [Migration("20260211173111_MoveServiceProductTypeToBaseService")]
    public partial class MoveServiceProductTypeToBaseService : Migration
    {
    }
}
