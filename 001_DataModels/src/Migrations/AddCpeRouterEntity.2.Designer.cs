using DataModels.DbContext;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace DataModels.Migrations
{
    [DbContextAttribute(typeof(SqlDbContext))]
    [Migration("20260305103102_AddCpeRouterEntity")]
    partial class AddCpeRouterEntity
    {
    }
}
