#nullable disable

using Microsoft.EntityFrameworkCore.Migrations;

namespace DataModels.Migrations
{
    /// <inheritdoc />
    public partial class AddAddressToSupplementaryBroadbandCoverage : Migration
    {
    }
}
