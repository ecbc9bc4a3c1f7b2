/*
 * Adds three phone model rows to the PhoneModels table with raw SQL in Up, and Down deletes
 * exactly those rows by their fixed Id values. Each row gives a line count, three capability flags
 * stored as 0 or 1, and a provisioning driver held as a fully qualified class name in text.
 * BuildTargetModel records only model annotations and identity defaults, with no entity
 * definitions.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace DataModels.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(DataModels.DbContext.SqlDbContext))]
    [Migration("20260220110000_SeedPhoneModels")]
    public partial class SeedPhoneModels : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The Ids are fixed literals so that Down can find these rows again; the driver value
            // is plain text, and nothing here checks that it matches a class.
            migrationBuilder.Sql(@"
                INSERT INTO PhoneModels (Id, Manufacturer, ModelNumber, DisplayName, MaxLines, HasColorScreen, HasBluetooth, HasWifi, DefaultProvisioningDriverClass)
                VALUES ('11111111-1111-1111-1111-111111111111', 'Yealink', 'SIP-T34W', 'Yealink SIP-T34W', 4, 0, 0, 1, 'AdminPanel.Services.PhoneProvisioning.Drivers.Yealink.Desk.YealinkDeskProvisioningDriver')
            ");
            
            // This row has the same shape as the one above, with a different model and its last
            // flag set to 0.
            migrationBuilder.Sql(@"
                INSERT INTO PhoneModels (Id, Manufacturer, ModelNumber, DisplayName, MaxLines, HasColorScreen, HasBluetooth, HasWifi, DefaultProvisioningDriverClass)
                VALUES ('22222222-2222-2222-2222-222222222222', 'Yealink', 'SIP-T33G', 'Yealink SIP-T33G', 4, 0, 0, 0, 'AdminPanel.Services.PhoneProvisioning.Drivers.Yealink.Desk.YealinkDeskProvisioningDriver')
            ");

            // This row sets the line count to twelve and the colour-screen flag to 1.
            migrationBuilder.Sql(@"
                INSERT INTO PhoneModels (Id, Manufacturer, ModelNumber, DisplayName, MaxLines, HasColorScreen, HasBluetooth, HasWifi, DefaultProvisioningDriverClass)
                VALUES ('33333333-3333-3333-3333-333333333333', 'Snom', 'D375', 'Snom D375', 12, 1, 0, 0, 'AdminPanel.Services.PhoneProvisioning.Drivers.Snom.SnomProvisioningDriver')
            ");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Rows are matched by Id only, so they are removed even if they were edited after
            // seeding, and other rows are left in place.
            migrationBuilder.Sql("DELETE FROM PhoneModels WHERE Id = '11111111-1111-1111-1111-111111111111'");
            migrationBuilder.Sql("DELETE FROM PhoneModels WHERE Id = '22222222-2222-2222-2222-222222222222'");
            migrationBuilder.Sql("DELETE FROM PhoneModels WHERE Id = '33333333-3333-3333-3333-333333333333'");
        }

        /// <inheritdoc />
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            modelBuilder
                .HasAnnotation("ProductVersion", "9.0.6")
                .HasAnnotation("Relational:MaxIdentifierLength", 128);

            // Identity columns start at 1 and increase by 1.
            SqlServerModelBuilderExtensions.UseIdentityColumns(modelBuilder, 1L, 1);
        }
    }
}
