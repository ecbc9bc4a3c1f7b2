using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace DataModels.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(DataModels.DbContext.SqlDbContext))]
    [Migration("20260512072422_AddTicketTaggedUsers")]
    public partial class AddTicketTaggedUsers : Migration
    {
    }
}
