using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using DataModels.DbContext;

namespace DataModels.Migrations
{
    [DbContext(typeof(SqlDbContext))]
    [Migration("20260224102802_AddDualLogoSupport")]
    public partial class AddDualLogoSupport : Migration
    {
    }
}
