using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using DataModels.DbContext;

#nullable disable

namespace DataModels.Migrations
{
    [DbContext(typeof(SqlDbContext))]
    [Migration("20260321162015_AddRecurringItemAndMeteredServiceWithServicePricing")]
    public partial class AddRecurringItemAndMeteredServiceWithServicePricing : Migration
    {
    }
}
