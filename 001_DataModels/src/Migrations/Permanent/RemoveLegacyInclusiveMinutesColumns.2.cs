using Microsoft.EntityFrameworkCore.Migrations;

namespace DataModels.Migrations.Permanent
{
    public partial class RemoveLegacyInclusiveMinutesColumns : Migration
    {
    }
}
