using DataModels.DbContext;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace DataModels.Migrations.Permanent
{
    [DbContext(typeof(SqlDbContext))]
    [Migration("20260720144442_SupervisorPathHealthAndSignallingProfiles")]
    public partial class SupervisorPathHealthAndSignallingProfiles : Migration
    {
    }
}
