using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

using DataModels.DbContext;

#nullable disable

namespace DataModels.Migrations.Permanent
{
    /// <inheritdoc />
    [DbContext(typeof(SqlDbContext))]
    [Migration("20260729071617_AddRoleServiceAreaMetadata")]
    public partial class AddRoleServiceAreaMetadata : Migration
    {
    }
}
