/*
 * Seeds one PhoneModel row for the TA100 adapter when the migration is applied, and removes it
 * when the migration is rolled back. Up inserts only if no row with this manufacturer and model
 * number exists. Down deletes by the shared TA100Id, so a matching row that already existed under
 * another Id is left in place on rollback.
 */
using DataModels.DbContext;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace DataModels.Migrations
{
    /// <summary>
    /// Registers the Yeastar TA100 as a PhoneModel row, using the Yeastar TA100
    /// provisioning driver class.
    /// </summary>
    [DbContext(typeof(SqlDbContext))]
    [Migration("20260520100000_SeedYeastarTA100PhoneModel")]
    public partial class SeedYeastarTA100PhoneModel : Migration
    {
        /// <summary>
        /// Fixed Id shared by Up and Down, so that rollback targets exactly the row this migration
        /// inserted.
        /// </summary>
        private static readonly string TA100Id = "55555555-0000-0000-0000-000000000001";

        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The IF NOT EXISTS guard makes a rerun insert nothing. The row gets one line, zero
            // for every capability flag and count, and a NULL ExternalModelId.
            migrationBuilder.Sql($@"
IF NOT EXISTS (SELECT 1 FROM PhoneModels WHERE ModelNumber = 'TA100' AND Manufacturer = 'Yeastar')
BEGIN
    INSERT INTO PhoneModels
        (Id, Manufacturer, ModelNumber, DisplayName, MaxLines,
         HasColorScreen, HasBluetooth, HasWifi,
         MaxDectHandsets, MaxQuickKeys, QuickKeysSupportBlf,
         DefaultProvisioningDriverClass, ExternalModelId)
    VALUES
        ('{TA100Id}', 'Yeastar', 'TA100', 'Yeastar TA100 ATA', 1,
         0, 0, 0,
         0, 0, 0,
         'AdminPanel.Services.PhoneProvisioning.Drivers.Yeastar.TA100.YeastarTA100ProvisioningDriver', NULL);
END
", suppressTransaction: false);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.Sql($@"DELETE FROM PhoneModels WHERE Id = '{TA100Id}'", suppressTransaction: false);
        }
    }
}
