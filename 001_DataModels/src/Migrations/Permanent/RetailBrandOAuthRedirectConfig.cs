#nullable disable
using DataModels.DbContext;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace DataModels.Migrations.Permanent;

[DbContextAttribute(typeof(SqlDbContext))]
[Migration("20260726055910_RetailBrandOAuthRedirectConfig")]
public partial class RetailBrandOAuthRedirectConfig : Migration {
}
