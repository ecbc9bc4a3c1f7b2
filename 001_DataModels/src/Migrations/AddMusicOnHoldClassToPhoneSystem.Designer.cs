using DataModels.DbContext;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace DataModels.Migrations
{
    [DbContext(typeof(SqlDbContext))]
    [Migration("20260109140438_AddMusicOnHoldClassToPhoneSystem")]
    public partial class AddMusicOnHoldClassToPhoneSystem : Migration
    {
    }
}
