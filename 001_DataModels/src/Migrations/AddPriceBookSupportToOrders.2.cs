#nullable disable

using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace DataModels.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(DataModels.DbContext.SqlDbContext))]
    [Migration("20260225074201_AddPriceBookSupportToOrders")]
    public partial class AddPriceBookSupportToOrders : Migration
    {
    }
}
