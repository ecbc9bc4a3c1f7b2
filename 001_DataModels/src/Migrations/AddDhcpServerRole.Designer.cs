using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Microsoft.AspNetCore.Identity.EntityFrameworkCore;
using DataModels.DbContext;

#nullable disable

namespace DataModels.Migrations
{
    [DbContext(typeof(SqlDbContext))]
    [Migration("20260312152453_AddDhcpServerRole")]
    partial class AddDhcpServerRole
    {
    }
}
