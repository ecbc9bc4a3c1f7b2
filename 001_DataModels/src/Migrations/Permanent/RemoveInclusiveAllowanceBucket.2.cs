using DataModels.DbContext;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace DataModels.Migrations.Permanent
{
    /// <inheritdoc />
    [DbContext(typeof(SqlDbContext))]
    [Migration("20260727192919_RemoveInclusiveAllowanceBucket")]
    public partial class RemoveInclusiveAllowanceBucket : Migration
    {
    }
}
