using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace DataModels.Migrations.Permanent
{
    /// <inheritdoc />
    public partial class ConsumerTicketRequester : Migration
    {
    }
}
