using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace DataModels.Migrations;

/// <inheritdoc />
public partial class RemoveCallDetailRecordFromSqlContext : Migration
{
}
