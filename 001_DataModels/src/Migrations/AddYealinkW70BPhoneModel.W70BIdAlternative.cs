/*
 * Holds a fixed identifier string shared across this partial migration class.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace DataModels.Migrations
{
    /// <inheritdoc />
    public partial class AddYealinkW70BPhoneModel : Migration
    {
        /// <summary>
        /// GUID-formatted text, set once and identical on every run.
        /// </summary>
        private static readonly string W70BId = "44444444-0000-0000-0000-000000000001";
    }
}
