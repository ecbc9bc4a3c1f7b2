using DataModels.DbContext;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace DataModels.Migrations
{
    /// <inheritdoc />
    [DbContextAttribute(typeof(SqlDbContext))]
    [Migration("20260103065909_AddVoiceMediaRoleApiConfig")]
    public partial class AddVoiceMediaRoleApiConfig : Migration
    {

    }
}
