using DataModels.DbContext;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace DataModels.Migrations
{
    [DbContext(typeof(SqlDbContext))]
    [Migration("20260122123527_RemoveTwoFactorRequiredAndCanBeAccountManager")]
    public partial class RemoveTwoFactorRequiredAndCanBeAccountManager : Migration
    {
    }
}
