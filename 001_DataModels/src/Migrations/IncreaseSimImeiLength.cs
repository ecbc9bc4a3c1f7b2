using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Migrations;

namespace DataModels.Migrations
{
    /// <inheritdoc />
    public partial class IncreaseSimImeiLength : Migration
    {
    }
}
