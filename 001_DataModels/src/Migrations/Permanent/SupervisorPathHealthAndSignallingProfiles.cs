/*
 * Extends the schema for supervised devices with per-path configuration, path event history,
 * current path state and versioned signalling profiles, then seeds a fixed set of profiles. Up
 * first adds a nullable profile reference to SupervisorDevices, then creates the three path
 * tables, each tied to SupervisorDevices by a cascading foreign key. It then creates the lookup
 * indexes and adds the restricting foreign key from devices to profiles. The profile rows are
 * inserted last, so the unique Code/Version index already applies to them.
 */
using DataModels.DbContext;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace DataModels.Migrations.Permanent
{
    /// <inheritdoc />
    [DbContext(typeof(SqlDbContext))]
    [Migration("20260720144442_SupervisorPathHealthAndSignallingProfiles")]
    public partial class SupervisorPathHealthAndSignallingProfiles : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable so that device rows already in the table can take the new column without a
            // value; those nulls also pass the foreign key added further down, since
            // SignallingProfiles is still empty at this point.
            migrationBuilder.AddColumn<Guid>(
                name: "SignallingProfileId",
                table: "SupervisorDevices",
                type: "uniqueidentifier",
                nullable: true);

            // Each profile row holds the timing rules for one signalling category. Code plus
            // Version identifies a revision, and EffectiveFromUtc and SupersededAtUtc bound when
            // it applies. The *Seconds columns hold intervals in seconds and *Hours holds hours.
            // The alternative-path and catastrophic-check columns are nullable because single-path
            // profiles leave them empty. Both percentage columns are decimal(5,2), so values up to
            // 999.99 with two decimals fit.
            migrationBuilder.CreateTable(
                name: "SignallingProfiles",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    Code = table.Column<string>(type: "nvarchar(30)", maxLength: 30, nullable: false),
                    Name = table.Column<string>(type: "nvarchar(100)", maxLength: 100, nullable: false),
                    BasedOnCategory = table.Column<string>(type: "nvarchar(10)", maxLength: 10, nullable: true),
                    StandardEdition = table.Column<string>(type: "nvarchar(60)", maxLength: 60, nullable: true),
                    GradedPathCount = table.Column<int>(type: "int", nullable: false),
                    PrimaryReportingSeconds = table.Column<int>(type: "int", nullable: false),
                    AlternativeReportingSeconds = table.Column<int>(type: "int", nullable: true),
                    AlternativeSteppedUpSeconds = table.Column<int>(type: "int", nullable: true),
                    AllPathsFailedSeconds = table.Column<int>(type: "int", nullable: false),
                    CatastrophicCheckSeconds = table.Column<int>(type: "int", nullable: true),
                    MissThreshold = table.Column<int>(type: "int", nullable: false),
                    MaxReportDelayHours = table.Column<int>(type: "int", nullable: false),
                    RequiresSecurity = table.Column<bool>(type: "bit", nullable: false),
                    AvailabilityTargetPercent = table.Column<decimal>(type: "decimal(5,2)", precision: 5, scale: 2, nullable: true),
                    PerPathAvailabilityPercent = table.Column<decimal>(type: "decimal(5,2)", precision: 5, scale: 2, nullable: true),
                    IsSystemDefined = table.Column<bool>(type: "bit", nullable: false),
                    Version = table.Column<int>(type: "int", nullable: false),
                    EffectiveFromUtc = table.Column<DateTime>(type: "datetime2", nullable: false),
                    SupersededAtUtc = table.Column<DateTime>(type: "datetime2", nullable: true),
                    CreatedAtUtc = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedByUserId = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    ModifiedAtUtc = table.Column<DateTime>(type: "datetime2", nullable: true),
                    ModifiedByUserId = table.Column<string>(type: "nvarchar(max)", nullable: true)
                },
                constraints: table =>
                {
                    // No default value is declared for Id, so every insert has to supply the Guid
                    // itself, as the seed rows below do.
                    table.PrimaryKey("PK_SignallingProfiles", x => x.Id);
                });

            // Lists the paths configured for a device, each with an interface type and an
            // activation flag. The unique index created further down allows only one row per
            // device and Path number.
            migrationBuilder.CreateTable(
                name: "SupervisorDevicePaths",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    SupervisorDeviceId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    Path = table.Column<int>(type: "int", nullable: false),
                    InterfaceType = table.Column<int>(type: "int", nullable: false),
                    EffectiveFromUtc = table.Column<DateTime>(type: "datetime2", nullable: false),
                    IsActive = table.Column<bool>(type: "bit", nullable: false),
                    CreatedAtUtc = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedByUserId = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    ModifiedAtUtc = table.Column<DateTime>(type: "datetime2", nullable: true),
                    ModifiedByUserId = table.Column<string>(type: "nvarchar(max)", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SupervisorDevicePaths", x => x.Id);
                    // Cascade delete: removing a supervisor device also removes its configured
                    // path rows.
                    table.ForeignKey(
                        name: "FK_SupervisorDevicePaths_SupervisorDevices_SupervisorDeviceId",
                        column: x => x.SupervisorDeviceId,
                        principalTable: "SupervisorDevices",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Event log of path reports. No unique constraint limits it, so a device and path can
            // have any number of rows. ReportedAtUtc and ReceivedAtUtc are stored separately, and
            // SequenceNumber is bigint. Fabric is a single character, and Details is limited to
            // 100 characters.
            migrationBuilder.CreateTable(
                name: "SupervisorPathHistories",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    SupervisorDeviceId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    Path = table.Column<int>(type: "int", nullable: false),
                    Fabric = table.Column<string>(type: "nvarchar(1)", maxLength: 1, nullable: false),
                    EventType = table.Column<int>(type: "int", nullable: false),
                    Status = table.Column<int>(type: "int", nullable: false),
                    SequenceNumber = table.Column<long>(type: "bigint", nullable: false),
                    ReportedAtUtc = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ReceivedAtUtc = table.Column<DateTime>(type: "datetime2", nullable: false),
                    PreviousStatus = table.Column<int>(type: "int", nullable: true),
                    IsAvailable = table.Column<bool>(type: "bit", nullable: true),
                    SourceReportId = table.Column<Guid>(type: "uniqueidentifier", nullable: true),
                    Details = table.Column<string>(type: "nvarchar(100)", maxLength: 100, nullable: true),
                    IsDegraded = table.Column<bool>(type: "bit", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SupervisorPathHistories", x => x.Id);
                    // Cascade delete: a device's path history is removed together with the device.
                    table.ForeignKey(
                        name: "FK_SupervisorPathHistories_SupervisorDevices_SupervisorDeviceId",
                        column: x => x.SupervisorDeviceId,
                        principalTable: "SupervisorDevices",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Holds the latest known state per device, path and fabric, unique by the index
            // created below. EventCount and LastSequenceNumber are non-null counters, so inserts
            // must supply starting values. IsAvailable and IsDegraded stay nullable, and they may
            // be unknown before the first report.
            migrationBuilder.CreateTable(
                name: "SupervisorPathStates",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    SupervisorDeviceId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    Path = table.Column<int>(type: "int", nullable: false),
                    Fabric = table.Column<string>(type: "nvarchar(1)", maxLength: 1, nullable: false),
                    Status = table.Column<int>(type: "int", nullable: false),
                    IsAvailable = table.Column<bool>(type: "bit", nullable: true),
                    StatusChangedAtUtc = table.Column<DateTime>(type: "datetime2", nullable: false),
                    LastReportedAtUtc = table.Column<DateTime>(type: "datetime2", nullable: true),
                    LastEventType = table.Column<int>(type: "int", nullable: true),
                    IsDegraded = table.Column<bool>(type: "bit", nullable: true),
                    EventCount = table.Column<int>(type: "int", nullable: false),
                    LastSequenceNumber = table.Column<long>(type: "bigint", nullable: false),
                    LastKeepAliveReceivedAtUtc = table.Column<DateTime>(type: "datetime2", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SupervisorPathStates", x => x.Id);
                    // Cascade delete: current path states disappear with their device, as the
                    // configured paths and history rows do.
                    table.ForeignKey(
                        name: "FK_SupervisorPathStates_SupervisorDevices_SupervisorDeviceId",
                        column: x => x.SupervisorDeviceId,
                        principalTable: "SupervisorDevices",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Indexes the new foreign key column, so lookups of the devices that use a given
            // profile can use an index, including the check made when a profile is deleted under
            // Restrict.
            migrationBuilder.CreateIndex(
                name: "IX_SupervisorDevices_SignallingProfileId",
                table: "SupervisorDevices",
                column: "SignallingProfileId");

            // Unique pair: a code may appear in several versions, but repeating a code with the
            // same version fails. For example, inserting a second SP3 row with Version 1 is
            // rejected.
            migrationBuilder.CreateIndex(
                name: "IX_SignallingProfiles_Code_Version",
                table: "SignallingProfiles",
                columns: new[] { "Code", "Version" },
                unique: true);

            // Enforces one configured row per device and path number; adding path 1 twice for the
            // same device fails.
            migrationBuilder.CreateIndex(
                name: "IX_SupervisorDevicePaths_Device_Path",
                table: "SupervisorDevicePaths",
                columns: new[] { "SupervisorDeviceId", "Path" },
                unique: true);

            // Not unique, since history can repeat timestamps. With the device first and
            // ReportedAtUtc second, a time-range query for one device can be served by this index.
            migrationBuilder.CreateIndex(
                name: "IX_SupervisorPathHistories_Device_ReportedAt",
                table: "SupervisorPathHistories",
                columns: new[] { "SupervisorDeviceId", "ReportedAtUtc" });

            // Unique on all three columns, so the same path can have one state row per Fabric
            // value, but never two for the same fabric.
            migrationBuilder.CreateIndex(
                name: "IX_SupervisorPathStates_Device_Path_Fabric",
                table: "SupervisorPathStates",
                columns: new[] { "SupervisorDeviceId", "Path", "Fabric" },
                unique: true);

            // Restrict: deleting a profile that any device still references fails instead of
            // clearing or deleting those devices. Devices whose profile is null are not affected.
            migrationBuilder.AddForeignKey(
                name: "FK_SupervisorDevices_SignallingProfiles_SignallingProfileId",
                table: "SupervisorDevices",
                column: "SignallingProfileId",
                principalTable: "SignallingProfiles",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);

            // Seed the fixed EN 50136-1 / PD 6669 profiles.
            const string En = "BS EN 50136-1:2012+A1:2018";
            // Both edition strings have to fit the nvarchar(60) StandardEdition column.
            const string Pd = "PD 6669:2017";
            // A fixed UTC value rather than the clock, so each database that applies this
            // migration gets identical EffectiveFromUtc and CreatedAtUtc values in the seed rows.
            DateTime seedTime = new DateTime(2026, 7, 20, 0, 0, 0, DateTimeKind.Utc);

            // Values in each row follow the column array's order, so the two must change together.
            // All twelve rows are Version 1, system defined and not superseded, with a miss
            // threshold of 3. Single-path rows leave the alternative and catastrophic columns null
            // and repeat the primary interval as the all-paths-failed interval (SP2: 90000 and
            // 90000, i.e. 25 hours). Every dual-path row repeats its primary interval as the
            // stepped-up interval. In DP2, DP2+ and DP3 the all-paths-failed value equals the
            // primary interval plus the catastrophic check (DP2: 1800 + 60 = 1860). The "+" rows
            // name their base code in BasedOnCategory.
            migrationBuilder.InsertData("SignallingProfiles",
                columns: new[] { "Id", "Code", "Name", "BasedOnCategory", "StandardEdition", "GradedPathCount",
                    "PrimaryReportingSeconds", "AlternativeReportingSeconds", "AlternativeSteppedUpSeconds",
                    "AllPathsFailedSeconds", "CatastrophicCheckSeconds", "MissThreshold", "MaxReportDelayHours",
                    "RequiresSecurity", "AvailabilityTargetPercent", "PerPathAvailabilityPercent", "IsSystemDefined",
                    "Version", "EffectiveFromUtc", "SupersededAtUtc", "CreatedAtUtc", "CreatedByUserId",
                    "ModifiedAtUtc", "ModifiedByUserId" },
                values: new object[,]
                {
                    { new Guid("a0000000-5013-6001-0000-000000000001"), "SP1", "EN 50136 SP1", null, En, 1, 2764800, null, null, 2764800, null, 3, 0, false, null, null, true, 1, seedTime, null, seedTime, null, null, null },
                    { new Guid("a0000000-5013-6001-0000-000000000002"), "SP2", "EN 50136 SP2", null, En, 1, 90000, null, null, 90000, null, 3, 0, false, null, null, true, 1, seedTime, null, seedTime, null, null, null },
                    { new Guid("a0000000-5013-6001-0000-000000000003"), "SP3", "EN 50136 SP3", null, En, 1, 1800, null, null, 1800, null, 3, 0, false, null, null, true, 1, seedTime, null, seedTime, null, null, null },
                    { new Guid("a0000000-5013-6001-0000-000000000013"), "SP3+", "PD 6669 SP3+", "SP3", Pd, 1, 600, null, null, 600, null, 3, 0, false, null, null, true, 1, seedTime, null, seedTime, null, null, null },
                    { new Guid("a0000000-5013-6001-0000-000000000004"), "SP4", "EN 50136 SP4", null, En, 1, 180, null, null, 180, null, 3, 0, true, 97.0m, null, true, 1, seedTime, null, seedTime, null, null, null },
                    { new Guid("a0000000-5013-6001-0000-000000000005"), "SP5", "EN 50136 SP5", null, En, 1, 90, null, null, 90, null, 3, 0, true, 99.0m, null, true, 1, seedTime, null, seedTime, null, null, null },
                    { new Guid("a0000000-5013-6001-0000-000000000006"), "SP6", "EN 50136 SP6", null, En, 1, 20, null, null, 20, null, 3, 0, true, 99.8m, null, true, 1, seedTime, null, seedTime, null, null, null },
                    { new Guid("a0000000-5013-6002-0000-000000000001"), "DP1", "EN 50136 DP1", null, En, 2, 90000, 180000, 90000, 90000, 60, 3, 0, false, null, null, true, 1, seedTime, null, seedTime, null, null, null },
                    { new Guid("a0000000-5013-6002-0000-000000000002"), "DP2", "EN 50136 DP2", null, En, 2, 1800, 90000, 1800, 1860, 60, 3, 0, false, 99.0m, 90.0m, true, 1, seedTime, null, seedTime, null, null, null },
                    { new Guid("a0000000-5013-6002-0000-000000000012"), "DP2+", "PD 6669 DP2+", "DP2", Pd, 2, 600, 90000, 600, 660, 60, 3, 0, false, null, null, true, 1, seedTime, null, seedTime, null, null, null },
                    { new Guid("a0000000-5013-6002-0000-000000000003"), "DP3", "EN 50136 DP3", null, En, 2, 180, 90000, 180, 240, 60, 3, 0, true, 99.8m, 95.5m, true, 1, seedTime, null, seedTime, null, null, null },
                    { new Guid("a0000000-5013-6002-0000-000000000004"), "DP4", "EN 50136 DP4", null, En, 2, 90, 18000, 90, 180, null, 3, 0, true, 99.8m, 95.5m, true, 1, seedTime, null, seedTime, null, null, null }
                });
        }
    }
}
