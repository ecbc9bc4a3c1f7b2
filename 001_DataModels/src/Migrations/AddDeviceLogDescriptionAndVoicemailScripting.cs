using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace DataModels.Migrations
{
    /// <inheritdoc />
    [Microsoft.EntityFrameworkCore.Infrastructure.DbContext(typeof(DataModels.DbContext.SqlDbContext))]
    [Migration("20260417192905_AddDeviceLogDescriptionAndVoicemailScripting")]
    public partial class AddDeviceLogDescriptionAndVoicemailScripting : Migration
    {
    }
}
