#nullable disable

using Microsoft.EntityFrameworkCore.Migrations;

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace DataModels.Migrations
{
    /// <inheritdoc />
    [Microsoft.EntityFrameworkCore.Infrastructure.DbContext(typeof(global::DataModels.DbContext.SqlDbContext))]
    [Migration("20260409173639_MakeHardwarePhoneModelIdNullable")]
    public partial class MakeHardwarePhoneModelIdNullable : Migration
    {
    }
}
