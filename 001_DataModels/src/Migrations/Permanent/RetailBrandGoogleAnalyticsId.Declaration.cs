using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using DataModels.DbContext;

#nullable disable

namespace DataModels.Migrations.Permanent
{
    /// <inheritdoc />
    public partial class RetailBrandGoogleAnalyticsId : Migration
    {
    }
}
