using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace DataModels.Migrations.Permanent
{
    /// <inheritdoc />
    [Microsoft.EntityFrameworkCore.Infrastructure.DbContext(typeof(DataModels.DbContext.SqlDbContext))]
    [Migration("20260725081943_ConsumerTicketRequester")]
    public partial class ConsumerTicketRequester : Migration
    {
    }
}
