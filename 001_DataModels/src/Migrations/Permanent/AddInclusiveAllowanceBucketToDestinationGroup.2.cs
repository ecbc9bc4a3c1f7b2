#nullable disable

using DataModels.DbContext;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace DataModels.Migrations.Permanent;

/// <inheritdoc />
[DbContext(typeof(SqlDbContext))]
[Migration("20260725115132_AddInclusiveAllowanceBucketToDestinationGroup")]
public partial class AddInclusiveAllowanceBucketToDestinationGroup : Migration
{
}
