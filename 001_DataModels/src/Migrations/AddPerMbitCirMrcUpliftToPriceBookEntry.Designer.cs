using DataModels.DbContext;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

#nullable disable

namespace DataModels.Migrations
{
    [DbContext(typeof(SqlDbContext))]
    [Migration("20260302210038_AddPerMbitCirMrcUpliftToPriceBookEntry")]
    public partial class AddPerMbitCirMrcUpliftToPriceBookEntry : Migration
    {
    }
}
