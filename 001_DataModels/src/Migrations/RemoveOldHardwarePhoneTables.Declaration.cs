using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.SqlServer;

namespace DataModels.Migrations
{
    /// <inheritdoc />
    public partial class RemoveOldHardwarePhoneTables : Migration
    {
    }
}
