using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore;

#nullable disable

namespace DataModels.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(DbContext.SqlDbContext))]
    [Migration("20251215072409_AddOrganisationIdToAccessProfile")]
    public partial class AddOrganisationIdToAccessProfile : Migration
    {
    }
}
