#pragma warning disable CS0618
using System.Reflection.Emit;
using DataModels.DbContext;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

#nullable disable

namespace DataModels.Migrations
{
    [DbContext(typeof(SqlDbContext))]
    [Migration("20260715090559_AddOrderTypeToFunnelLead")]
    public partial class AddOrderTypeToFunnelLead : Migration
    {
    }
}
