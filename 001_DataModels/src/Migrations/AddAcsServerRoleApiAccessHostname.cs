using DataModels.DbContext;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace DataModels.Migrations
{
    /// <inheritdoc />
    [Microsoft.EntityFrameworkCore.Infrastructure.DbContext(typeof(SqlDbContext))]
    [Migration("20260312162856_AddAcsServerRoleApiAccessHostname")]
    public partial class AddAcsServerRoleApiAccessHostname : Migration
    {
    }
}
