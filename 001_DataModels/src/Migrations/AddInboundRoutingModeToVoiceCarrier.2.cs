using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace DataModels.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(DataModels.DbContext.SqlDbContext))]
    [Migration("20260112101641_AddInboundRoutingModeToVoiceCarrier")]
    public partial class AddInboundRoutingModeToVoiceCarrier : Migration
    {
    }
}
