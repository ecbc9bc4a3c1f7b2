using Microsoft.EntityFrameworkCore.Migrations;

namespace DataModels.Migrations
{
    /// <inheritdoc />
    public partial class AddNetworkApplianceBandProductType : Migration
    {
    }
}
