using DataModels.DbContext;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace DataModels.Migrations
{
    [DbContext(typeof(SqlDbContext))]
    [Migration("20260228142739_AddOrderItemIdToJourneyStep")]
    public partial class AddOrderItemIdToJourneyStep : Migration
    {
    }
}
