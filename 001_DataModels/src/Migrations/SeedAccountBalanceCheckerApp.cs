/*
 * Seeds one "Account Balance Checker" row into PlatformScriptApps, reading its Lua script, outputs
 * JSON and configuration schema JSON from a SeedData folder found by climbing four directories
 * above the running assembly's base directory. Up reads all three files before issuing a single
 * INSERT, and Down removes the row by matching its name and part of its description.
 */
using System;
using System.IO;
using Microsoft.EntityFrameworkCore.Migrations;

namespace DataModels.Migrations
{
    /// <inheritdoc />
    public partial class SeedAccountBalanceCheckerApp : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Read the script content from the SeedData folder
            var scriptPath = Path.Combine(
                AppDomain.CurrentDomain.BaseDirectory,
                "..", "..", "..", "..",
                "DataModels", "SeedData", "AccountBalanceChecker.lua"
            );

            // File.ReadAllText throws if the file is missing, so the migration fails before any
            // SQL is queued.
            var scriptCode = File.ReadAllText(scriptPath);

            // Read configuration schema from JSON file
            var configSchemaPath = Path.Combine(
                AppDomain.CurrentDomain.BaseDirectory,
                "..", "..", "..", "..",
                "DataModels", "SeedData", "AccountBalanceChecker_Config.json"
            );
            // Read into ConfigurationSchema, which the VALUES list places third, after
            // DeclaredOutputs, to match the column order.
            var configurationSchema = File.ReadAllText(configSchemaPath);

            // Read declared outputs from JSON file
            var outputsPath = Path.Combine(
                AppDomain.CurrentDomain.BaseDirectory,
                "..", "..", "..", "..",
                "DataModels", "SeedData", "AccountBalanceChecker_Outputs.json"
            );
            // Read the same way, so all three files must exist at migration time.
            var declaredOutputs = File.ReadAllText(outputsPath);

            // Each single quote in the file contents is doubled so it stays inside its N'...'
            // literal; for example don't becomes don''t. When no organisation has the fixed id,
            // the earliest-created organisation owns the app.
            migrationBuilder.Sql($@"
                DECLARE @SystemOrgId UNIQUEIDENTIFIER = '00000000-0000-0000-0000-000000000001'
                DECLARE @AppId UNIQUEIDENTIFIER = NEWID()

                -- Check if system org exists, if not use first org
                IF NOT EXISTS (SELECT 1 FROM Organisations WHERE Id = @SystemOrgId)
                BEGIN
                    SELECT TOP 1 @SystemOrgId = Id FROM Organisations ORDER BY CreatedDate
                END

                INSERT INTO PlatformScriptApps (
                    Id,
                    Name,
                    Description,
                    ScriptCode,
                    DeclaredOutputs,
                    ConfigurationSchema,
                    OwnerOrganisationId,
                    IsAdminOnly,
                    IsActive,
                    UsesAI,
                    CreatedAtUtc,
                    ModifiedAtUtc,
                    IsDeleted
                ) VALUES (
                    @AppId,
                    N'Account Balance Checker',
                    N'Non-AI example demonstrating DTMF input and external API integration for checking account balances',
                    N'{scriptCode.Replace("'", "''")}',
                    N'{declaredOutputs.Replace("'", "''")}',
                    N'{configurationSchema.Replace("'", "''")}',
                    @SystemOrgId,
                    0, -- Not admin only
                    1, -- Active
                    0, -- Not AI-based
                    GETUTCDATE(),
                    GETUTCDATE(),
                    0  -- Not deleted
                )
            ");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The inserted id comes from NEWID() and is not kept, so the row is found by its name
            // plus a fragment of its description.
            migrationBuilder.Sql(@"
                DELETE FROM PlatformScriptApps
                WHERE Name = N'Account Balance Checker'
                AND Description LIKE N'%Non-AI example demonstrating DTMF input%'
            ");
        }
    }
}
