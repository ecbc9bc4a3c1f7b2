/*
 * Reverses the carrier NNI migration. It drops the two NNI association tables and the carrier
 * interface table, removes the OffNet column from EthernetLines, and restores
 * IpAllocations.ServiceId1 with its index and a foreign key to Service.Id.
 */
#nullable disable

namespace DataModels.Migrations
{
    /// <inheritdoc />
    public partial class AddCarrierNniInterfacesAndServiceAssociations : global::Microsoft.EntityFrameworkCore.Migrations.Migration
    {
        /// <inheritdoc />
        protected override void Down(global::Microsoft.EntityFrameworkCore.Migrations.MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(
                name: "BroadbandLineNniAssociations");

            migrationBuilder.DropTable(
                name: "EthernetLineNniAssociations");

            migrationBuilder.DropTable(
                name: "CarrierNniInterfaces");

            // Dropping this column discards every stored OffNet value, and nothing in this method
            // brings them back.
            migrationBuilder.DropColumn(
                name: "OffNet",
                table: "EthernetLines");

            // The column is nullable so that existing IpAllocations rows can take it without a
            // value.
            migrationBuilder.AddColumn<global::System.Guid>(
                name: "ServiceId1",
                table: "IpAllocations",
                type: "uniqueidentifier",
                nullable: true);

            // The column is added first because both the index and the foreign key refer to it.
            migrationBuilder.CreateIndex(
                name: "IX_IpAllocations_ServiceId1",
                table: "IpAllocations",
                column: "ServiceId1");

            migrationBuilder.AddForeignKey(
                name: "FK_IpAllocations_Service_ServiceId1",
                table: "IpAllocations",
                column: "ServiceId1",
                principalTable: "Service",
                principalColumn: "Id");
        }
    }
}
