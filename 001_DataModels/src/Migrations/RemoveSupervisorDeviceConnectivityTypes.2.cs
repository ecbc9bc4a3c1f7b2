using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace DataModels.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(DataModels.DbContext.SqlDbContext))]
    [Migration("20260209111434_RemoveSupervisorDeviceConnectivityTypes")]
    public partial class RemoveSupervisorDeviceConnectivityTypes : Migration
    {
    }
}
