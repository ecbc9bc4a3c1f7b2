/*
 * Supplies an empty parameterless constructor for the RenameFunnelToRetail EF Core migration.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace DataModels.Migrations.Permanent
{
    /// <inheritdoc />
    public partial class RenameFunnelToRetail : Migration
    {
        /// <summary>
        /// The body is empty, so only the base Migration constructor runs.
        /// </summary>
        public RenameFunnelToRetail()
        {
        }
    }
}
