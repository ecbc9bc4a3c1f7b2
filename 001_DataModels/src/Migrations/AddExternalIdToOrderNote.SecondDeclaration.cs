using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace DataModels.Migrations {
    /// <inheritdoc />
    public partial class AddExternalIdToOrderNote : Migration { }
}
