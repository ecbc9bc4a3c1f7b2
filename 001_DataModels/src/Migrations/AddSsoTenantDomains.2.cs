using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace DataModels.Migrations
{
    [DbContext(typeof(DbContext.SqlDbContext))]
    [Migration("20251130180004_AddSsoTenantDomains")]
    public partial class AddSsoTenantDomains : Migration
    {
    }
}
