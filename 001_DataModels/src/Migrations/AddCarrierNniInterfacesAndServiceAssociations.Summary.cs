using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace DataModels.Migrations {
    /// <summary>
    /// Migration to add CarrierNniInterfaces table and ServiceAssociations table.
    /// </summary>
    public partial class AddCarrierNniInterfacesAndServiceAssociations : Migration {
    }
}
