using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace DataModels.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(DataModels.DbContext.SqlDbContext))]
    [Migration("20260316165357_RelaxEthernetLineValidationAndAddNetworkPort")]
    public partial class RelaxEthernetLineValidationAndAddNetworkPort : Migration
    {
    }
}
