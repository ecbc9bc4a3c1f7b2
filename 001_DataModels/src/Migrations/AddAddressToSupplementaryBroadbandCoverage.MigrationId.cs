using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace DataModels.Migrations;

[DbContext(typeof(DataModels.DbContext.SqlDbContext))]
[Migration("20260603111315_AddAddressToSupplementaryBroadbandCoverage")]
public partial class AddAddressToSupplementaryBroadbandCoverage : Migration
{
}
