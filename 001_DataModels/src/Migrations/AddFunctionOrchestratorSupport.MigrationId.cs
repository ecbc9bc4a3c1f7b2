using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace DataModels.Migrations
{
    [DbContext(typeof(DbContext.SqlDbContext))]
    [Migration("20251222092211_AddFunctionOrchestratorSupport")]
    public partial class AddFunctionOrchestratorSupport : Migration
    {
    }
}
