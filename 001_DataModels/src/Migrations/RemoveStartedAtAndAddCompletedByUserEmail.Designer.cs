using DataModels.DbContext;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

#nullable disable

namespace DataModels.Migrations
{
    [DbContext(typeof(SqlDbContext))]
    [Migration("20260226195620_RemoveStartedAtAndAddCompletedByUserEmail")]
    public partial class RemoveStartedAtAndAddCompletedByUserEmail : Migration
    {
    }
}
