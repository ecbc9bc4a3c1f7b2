using Microsoft.EntityFrameworkCore;
using DataModels.DbContext;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace DataModels.Migrations;

[DbContext(typeof(SqlDbContext))]
[Migration("20251126220617_AddSsoProviderIntegration")]
public partial class AddSsoProviderIntegration : Migration
{
}
