using DataModels.DbContext;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

#nullable disable

namespace DataModels.Migrations.Permanent
{
    [DbContext(typeof(SqlDbContext))]
    [Migration("20260726181955_RetailCheckoutAttemptRecovery")]
    public partial class RetailCheckoutAttemptRecovery : Migration
    {
    }
}
