using DataModels.DbContext;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace DataModels.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(SqlDbContext))]
    [Migration("20260304155145_RemoveUserOrganisationMemberships")]
    public partial class RemoveUserOrganisationMemberships : Migration
    {
    }
}
