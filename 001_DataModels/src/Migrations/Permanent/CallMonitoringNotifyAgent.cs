/*
 * Adds a required boolean column to PhoneSystems and an optional short text column to
 * CallMonitoringAudit, and Down drops both again so the migration can be rolled back.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace DataModels.Migrations.Permanent
{
    /// <inheritdoc />
    [Microsoft.EntityFrameworkCore.Infrastructure.DbContextAttribute(typeof(DataModels.DbContext.SqlDbContext))]
    [Migration("20260729062238_CallMonitoringNotifyAgent")]
    public partial class CallMonitoringNotifyAgent : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Because the column is non-nullable, the default of false gives existing rows a value
            // when it is added.
            migrationBuilder.AddColumn<bool>(
                name: "CallMonitoringNotifyAgent",
                table: "PhoneSystems",
                type: "bit",
                nullable: false,
                defaultValue: false);

            // Nullable, so existing audit rows keep null, and stored text is limited to 20
            // characters.
            migrationBuilder.AddColumn<string>(
                name: "MonitorMode",
                table: "CallMonitoringAudit",
                type: "nvarchar(20)",
                maxLength: 20,
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the column discards whatever values were stored in it after Up ran.
            migrationBuilder.DropColumn(
                name: "CallMonitoringNotifyAgent",
                table: "PhoneSystems");

            migrationBuilder.DropColumn(
                name: "MonitorMode",
                table: "CallMonitoringAudit");
        }
    }
}
