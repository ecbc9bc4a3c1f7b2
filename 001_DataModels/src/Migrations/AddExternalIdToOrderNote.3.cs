using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace DataModels.Migrations {
    /// <inheritdoc />
    [DbContext(typeof(DbContext.SqlDbContext))]
    [Migration("20260324114829_AddExternalIdToOrderNote")]
    public partial class AddExternalIdToOrderNote : Migration { }
}
