using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using DataModels.DbContext;

#nullable disable

namespace DataModels.Migrations.Permanent
{
    [DbContext(typeof(SqlDbContext))]
    [Migration("20260727154510_RetailPaymentProviderDrivers")]
    public partial class RetailPaymentProviderDrivers : Migration
    {
    }
}
