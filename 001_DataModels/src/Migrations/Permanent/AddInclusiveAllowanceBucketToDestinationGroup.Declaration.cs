#nullable disable

using DataModels.DbContext;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace DataModels.Migrations.Permanent;

/// <inheritdoc />
public partial class AddInclusiveAllowanceBucketToDestinationGroup : Migration
{
}
