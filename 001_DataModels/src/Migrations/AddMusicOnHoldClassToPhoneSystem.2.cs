using Microsoft.EntityFrameworkCore.Migrations;
using DataModels.DbContext;

#nullable disable

namespace DataModels.Migrations
{
    /// <inheritdoc />
    public partial class AddMusicOnHoldClassToPhoneSystem : Migration
    {
    }
}
