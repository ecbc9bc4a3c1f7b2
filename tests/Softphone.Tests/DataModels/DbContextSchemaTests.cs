/*
 * Builds each of the two EF Core contexts with SQL Server options and checks that the create
 * script rendered from its model names the expected tables, so an entity mapping that cannot form
 * a model fails the test.
 */
using DataModels.DbContext;
using Microsoft.EntityFrameworkCore;

namespace Softphone.Tests.DataModels;

public class DbContextSchemaTests
{
    // No SQL Server runs here: the provider only builds the model and renders the script.
    private const string Offline = "Server=127.0.0.1;Database=Portal;Trusted_Connection=False;User Id=sa;Password=x;Encrypt=False";

    [Fact]
    public void SqlDbContext_GeneratesCreateScript()
    {
        var options = new DbContextOptionsBuilder<SqlDbContext>().UseSqlServer(Offline).Options;
        using var db = new SqlDbContext(options);

        // GenerateCreateScript works from the model alone and opens no connection, which is why
        // the offline connection string is enough.
        var script = db.Database.GenerateCreateScript();

        // Only the presence of each table is checked, in the bracket-quoted form that SQL Server
        // scripts use.
        Assert.Contains("CREATE TABLE [SystemRoutingBlocks]", script);
        Assert.Contains("CREATE TABLE [RetailBrands]", script);
        Assert.Contains("CREATE TABLE [AspNetUsers]", script);
    }

    [Fact]
    public void RecordsDbContext_GeneratesCreateScript()
    {
        var options = new DbContextOptionsBuilder<RecordsDbContext>().UseSqlServer(Offline).Options;
        using var db = new RecordsDbContext(options);

        var script = db.Database.GenerateCreateScript();

        Assert.Contains("CREATE TABLE [CallDetailRecords]", script);
        Assert.Contains("CREATE TABLE [Recordings]", script);
    }
}
