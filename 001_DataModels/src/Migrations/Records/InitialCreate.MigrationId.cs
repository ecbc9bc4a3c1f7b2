using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace DataModels.Migrations.Records
{
    /// <inheritdoc />
    [DbContext(typeof(global::DataModels.DbContext.RecordsDbContext))]
    [Migration("20251120102538_InitialCreate")]
    public partial class InitialCreate : Migration
    {
    }
}
