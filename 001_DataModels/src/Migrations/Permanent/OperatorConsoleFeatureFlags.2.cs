#nullable disable

using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace DataModels.Migrations.Permanent
{
    [DbContext(typeof(DataModels.DbContext.SqlDbContext))]
    [Migration("20260728063702_OperatorConsoleFeatureFlags")]
    public partial class OperatorConsoleFeatureFlags : Migration
    {
    }
}
