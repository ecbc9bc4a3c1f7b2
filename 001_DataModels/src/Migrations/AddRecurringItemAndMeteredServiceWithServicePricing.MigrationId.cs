using DataModels.DbContext;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace DataModels.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(SqlDbContext))]
    [Migration("20260321162015_AddRecurringItemAndMeteredServiceWithServicePricing")]
    public partial class AddRecurringItemAndMeteredServiceWithServicePricing : Migration
    {
    }
}
