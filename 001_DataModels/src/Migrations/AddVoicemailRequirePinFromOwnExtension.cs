using DataModels;
using DataModels.DbContext;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace DataModels.Migrations
{
    [DbContext(typeof(SqlDbContext))]
    [Migration("20260414102958_AddVoicemailRequirePinFromOwnExtension")]
    public partial class AddVoicemailRequirePinFromOwnExtension : Migration
    {
    }
}
