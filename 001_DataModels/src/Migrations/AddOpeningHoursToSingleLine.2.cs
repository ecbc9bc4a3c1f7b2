using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

#nullable disable

namespace DataModels.Migrations
{
    [DbContext(typeof(DataModels.DbContext.SqlDbContext))]
    [Migration("20260113122955_AddOpeningHoursToSingleLine")]
    public partial class AddOpeningHoursToSingleLine : Migration
    {
    }
}
