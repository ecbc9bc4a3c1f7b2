#nullable disable

using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace DataModels.Migrations.Permanent
{
    public partial class OperatorConsoleFeatureFlags : Migration
    {
    }
}
