using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace DataModels.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(DataModels.DbContext.SqlDbContext))]
    [Migration("20260211102041_AddOrganisationIdToSupervisorDevice")]
    public partial class AddOrganisationIdToSupervisorDevice : Migration
    {
    }
}
