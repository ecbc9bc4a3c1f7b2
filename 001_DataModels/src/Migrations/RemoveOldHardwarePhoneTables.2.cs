using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.SqlServer;

namespace DataModels.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(DbContext.SqlDbContext))]
    [Migration("20260220104059_RemoveOldHardwarePhoneTables")]
    public partial class RemoveOldHardwarePhoneTables : Migration
    {
    }
}
