using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace DataModels.Migrations
{
    /// <inheritdoc />
    [Microsoft.EntityFrameworkCore.Infrastructure.DbContextAttribute(typeof(DataModels.DbContext.SqlDbContext))]
    [Migration("20260427091320_AddNotesToService")]
    public partial class AddNotesToService : Migration
    {
    }
}
