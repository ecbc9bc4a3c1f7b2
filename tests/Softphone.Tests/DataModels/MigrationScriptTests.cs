/*
 * Builds the SQL Server context from a connection string and asks it for the migrations it knows
 * and for the full migration script. Two named migrations must be listed. The script must create
 * the SimSolutions table and insert into the migrations history table.
 */
using DataModels.DbContext;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Softphone.Tests.DataModels;

public class MigrationScriptTests
{
    /// <summary>
    /// Only UseSqlServer reads this string; listing migrations and generating the script below use
    /// no live database.
    /// </summary>
    private const string Offline = "Server=127.0.0.1;Database=Portal;User Id=sa;Password=x;Encrypt=False";

    [Fact]
    public void SqlDbContext_MigrationsGenerateScript()
    {
        var options = new DbContextOptionsBuilder<SqlDbContext>().UseSqlServer(Offline).Options;
        using var db = new SqlDbContext(options);

        var found = db.GetService<IMigrationsAssembly>().Migrations.Keys.ToList();
        var script = db.GetService<IMigrator>().GenerateScript();

        Assert.Contains("20260724171004_RenameFunnelToRetail", found);
        Assert.Contains("20251226183244_AddSimManagement", found);
        Assert.Contains("CREATE TABLE [SimSolutions]", script);
        Assert.Contains("INSERT INTO [__EFMigrationsHistory]", script);
    }
}
