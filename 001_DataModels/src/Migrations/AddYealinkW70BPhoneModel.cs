/*
 * EF Core migration that adds one phone model row for a DECT base station on upgrade and removes
 * it on rollback. Up and Down both key the row by the shared W70BId constant, so the Id that Up
 * inserts is the one Down deletes.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace DataModels.Migrations
{
    [DbContext(typeof(DataModels.DbContext.SqlDbContext))]
    [Migration("20260410084645_AddYealinkW70BPhoneModel")]
    public partial class AddYealinkW70BPhoneModel : Migration
    {
        /// <summary>
        /// Fixed Id that is interpolated straight into both SQL statements.
        /// </summary>
        private static readonly string W70BId = "da9a0001-0001-0001-0001-000000000001";

        /// <summary>
        /// The insert is skipped whenever any row already has ModelNumber 'W70B', whatever its Id.
        /// Flags are written as 0 for false.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Seed the W70B DECT base station model and its DECT provisioning driver.
            // Idempotent insert: only inserts if the row does not already exist.

            migrationBuilder.Sql($@"
IF NOT EXISTS (SELECT 1 FROM PhoneModels WHERE ModelNumber = 'W70B')
BEGIN
    INSERT INTO PhoneModels
        (Id, Manufacturer, ModelNumber, DisplayName, MaxLines,
         HasColorScreen, HasBluetooth, HasWifi,
         MaxDectHandsets, MaxQuickKeys, QuickKeysSupportBlf,
         DefaultProvisioningDriverClass, ExternalModelId)
    VALUES
        ('{W70BId}', 'Yealink', 'W70B', 'Yealink W70B DECT Base Station', 10,
         0, 0, 0,
         10, 0, 0,
         'AdminPanel.Services.PhoneProvisioning.Drivers.Yealink.Dect.YealinkDectProvisioningDriver', NULL);
END
", suppressTransaction: false);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Deletes by Id, not ModelNumber, so a W70B row with a different Id is left in place.
            migrationBuilder.Sql($"DELETE FROM PhoneModels WHERE Id = '{W70BId}'", suppressTransaction: false);
        }
    }
}
