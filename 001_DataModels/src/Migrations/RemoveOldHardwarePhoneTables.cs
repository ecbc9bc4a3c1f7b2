/*
 * Removes the old hardware phone schema and the EarlyTerminationCharge columns from a SQL Server
 * database. Up runs its steps in dependency order: it drops the two charge columns, then every
 * foreign key touching the three phone tables, then the HardwareOrderLines indexes and columns,
 * and finally the tables. Apart from the two DropColumn calls, each step checks that its object
 * exists first, so it does nothing if the object is already gone. Down adds the charge columns
 * back but then throws, so this migration can't be rolled back.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace DataModels.Migrations
{
    [DbContext(typeof(DataModels.DbContext.SqlDbContext))]
    [Migration("20260220104059_RemoveOldHardwarePhoneTables")]
    public partial class RemoveOldHardwarePhoneTables : Migration
    {
        /// <summary>
        /// The order matters because SQL Server won't drop a table while a foreign key still
        /// references it, and won't drop a column while an index still uses it. The cursor matches
        /// keys where a phone table is either the referencing or the referenced side, so keys on
        /// HardwareOrderLines that point at HardwarePhones are removed before their columns. Any
        /// single constraint that fails to drop is caught and skipped, and the loop moves on.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Unlike the raw SQL steps below, these EF DropColumn calls have no existence check,
            // so the migration fails if either column is already missing.
            migrationBuilder.DropColumn(
                name: "EarlyTerminationCharge",
                table: "Service");

            // The same column name is removed from a second table, which keeps the two charge
            // columns in step with each other.
            migrationBuilder.DropColumn(
                name: "EarlyTerminationCharge",
                table: "PriceBookEntries");

            // Drop foreign key constraints first using dynamic SQL
            // This approach finds and drops all FK constraints referencing the tables we're removing
            migrationBuilder.Sql(@"
                DECLARE @SQL NVARCHAR(MAX) = N'';
                DECLARE @ConstraintName NVARCHAR(128);
                DECLARE @TableName NVARCHAR(128);
                DECLARE @SchemaName NVARCHAR(128);

                DECLARE constraint_cursor CURSOR FOR
                SELECT
                    OBJECT_SCHEMA_NAME(parent_object_id) AS SchemaName,
                    OBJECT_NAME(parent_object_id) AS TableName,
                    name AS ConstraintName
                FROM sys.foreign_keys
                WHERE referenced_object_id IN (OBJECT_ID('HardwarePhones'), OBJECT_ID('HardwarePhoneModels'), OBJECT_ID('HardwarePhoneManufacturers'))
                   OR parent_object_id IN (OBJECT_ID('HardwarePhones'), OBJECT_ID('HardwarePhoneModels'), OBJECT_ID('HardwarePhoneManufacturers'));

                OPEN constraint_cursor;
                FETCH NEXT FROM constraint_cursor INTO @SchemaName, @TableName, @ConstraintName;

                WHILE @@FETCH_STATUS = 0
                BEGIN
                    BEGIN TRY
                        SET @SQL = N'ALTER TABLE ' + QUOTENAME(@SchemaName) + '.' + QUOTENAME(@TableName)
                                 + ' DROP CONSTRAINT ' + QUOTENAME(@ConstraintName) + ';';
                        EXEC sp_executesql @SQL;
                    END TRY
                    BEGIN CATCH
                        -- Ignore errors (constraint might not exist)
                    END CATCH

                    FETCH NEXT FROM constraint_cursor INTO @SchemaName, @TableName, @ConstraintName;
                END

                CLOSE constraint_cursor;
                DEALLOCATE constraint_cursor;
            ");

            // Drop indexes on columns we're about to remove
            migrationBuilder.Sql(@"
                IF EXISTS (SELECT * FROM sys.indexes WHERE name = 'IX_HardwareOrderLines_HardwarePhoneAllocatedId' AND object_id = OBJECT_ID('HardwareOrderLines'))
                    DROP INDEX IX_HardwareOrderLines_HardwarePhoneAllocatedId ON HardwareOrderLines;

                IF EXISTS (SELECT * FROM sys.indexes WHERE name = 'IX_HardwareOrderLines_RequestedPhoneModelId' AND object_id = OBJECT_ID('HardwareOrderLines'))
                    DROP INDEX IX_HardwareOrderLines_RequestedPhoneModelId ON HardwareOrderLines;
            ");

            // Drop columns from HardwareOrderLines
            migrationBuilder.Sql(@"
                IF EXISTS (SELECT * FROM sys.columns WHERE name = 'HardwarePhoneAllocatedId' AND object_id = OBJECT_ID('HardwareOrderLines'))
                    ALTER TABLE HardwareOrderLines DROP COLUMN HardwarePhoneAllocatedId;

                IF EXISTS (SELECT * FROM sys.columns WHERE name = 'RequestedPhoneModelId' AND object_id = OBJECT_ID('HardwareOrderLines'))
                    ALTER TABLE HardwareOrderLines DROP COLUMN RequestedPhoneModelId;
            ");

            // Drop old tables (in correct dependency order)
            migrationBuilder.Sql(@"
                IF OBJECT_ID('HardwarePhones', 'U') IS NOT NULL
                    DROP TABLE HardwarePhones;

                IF OBJECT_ID('HardwarePhoneModels', 'U') IS NOT NULL
                    DROP TABLE HardwarePhoneModels;

                IF OBJECT_ID('HardwarePhoneManufacturers', 'U') IS NOT NULL
                    DROP TABLE HardwarePhoneManufacturers;
            ");
        }

        /// <summary>
        /// Rollback only goes as far as the two charge columns. The dropped phone tables, their
        /// columns on HardwareOrderLines and any data in them are never recreated.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The column is nullable, so it can be added to a table that already has rows without
            // a default value. Those rows get NULL, and the charge values that were dropped don't
            // come back.
            migrationBuilder.AddColumn<decimal>(
                name: "EarlyTerminationCharge",
                table: "Service",
                type: "decimal(18,2)",
                precision: 18,
                scale: 2,
                nullable: true);

            // The SQL type is the same decimal(18,2) as on Service, but here it is given only
            // through the type string, with no separate precision or scale.
            migrationBuilder.AddColumn<decimal>(
                name: "EarlyTerminationCharge",
                table: "PriceBookEntries",
                type: "decimal(18,2)",
                nullable: true);

            // The throw ends the rollback with an error, which stops any migration below this one
            // from being reverted through this path.
            throw new System.NotSupportedException("Cannot rollback RemoveOldHardwarePhoneTables migration - old schema is being replaced");
        }
    }
}
