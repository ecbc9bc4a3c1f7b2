using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace DataModels.Migrations.Permanent
{
    /// <inheritdoc />
    [Microsoft.EntityFrameworkCore.Infrastructure.DbContext(typeof(DataModels.DbContext.SqlDbContext))]
    [Migration("20260727075326_RingGroupRequireMemberConfirm")]
    public partial class RingGroupRequireMemberConfirm : Migration
    {
    }
}
