namespace DataModels.Migrations
{
    using DataModels.DbContext;
    using Microsoft.EntityFrameworkCore;
    using Microsoft.EntityFrameworkCore.Infrastructure;
    using Microsoft.EntityFrameworkCore.Migrations;

    [DbContext(typeof(SqlDbContext))]
    [Migration("20251206131938_AutoMigration")]
    public partial class AutoMigration : Migration
    {
    }
}
