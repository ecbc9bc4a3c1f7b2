/*
 * Exposes one part of the Identity-based database context: the entity sets for sites, supervisor
 * devices and paths, network appliance licensing, Acs device management, CPE routers and orders.
 * Entity Framework Core builds its model from these DbSet properties, so each listed type is
 * mapped and can be queried or saved through the context. OnConfiguring only adjusts warning
 * handling, so the database provider and connection have to come from the options the context is
 * created with.
 */
using DataModels.EntityModels.Platform;
using DataModels.EntityModels.Platform.Acs;
using DataModels.EntityModels.Commercial;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Identity.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Diagnostics;

namespace DataModels.DbContext
{
    public partial class SqlDbContext : IdentityDbContext<IdentityUser>
    {
        /// <summary>
        /// Each DbSet property adds its entity type to the model. By convention the property name
        /// also becomes the default table name, so renaming a property here changes the mapped
        /// table unless that table is configured explicitly.
        /// </summary>
        public DbSet<Site> Sites { get; set; }
        public DbSet<SupervisorDevice> SupervisorDevices { get; set; }
        public DbSet<SupervisorCertificate> SupervisorCertificates { get; set; }
        public DbSet<Sensor> Sensors { get; set; }
        public DbSet<Appliance> Appliances { get; set; }
        public DbSet<SupervisorAlert> SupervisorAlerts { get; set; }
        public DbSet<SignallingProfile> SignallingProfiles { get; set; }
        public DbSet<SupervisorDevicePath> SupervisorDevicePaths { get; set; }
        public DbSet<SupervisorPathState> SupervisorPathStates { get; set; }
        public DbSet<SupervisorPathHistory> SupervisorPathHistories { get; set; }
        public DbSet<InstallerSiteOverlay> InstallerSiteOverlays { get; set; }
        public DbSet<SiteMembership> SiteMemberships { get; set; }
        public DbSet<DeviceUserAssignment> DeviceUserAssignments { get; set; }

        /// <summary>
        /// These types are written with their full namespace because no using directive in this
        /// file imports the NetworkAppliances namespace.
        /// </summary>
        public DbSet<EntityModels.NetworkAppliances.NetworkApplianceLicence> NetworkApplianceLicences { get; set; }
        public DbSet<EntityModels.NetworkAppliances.NetworkApplianceInstance> NetworkApplianceInstances { get; set; }
        public DbSet<EntityModels.NetworkAppliances.NetworkApplianceFingerprintChange> NetworkApplianceFingerprintChanges { get; set; }
        public DbSet<EntityModels.NetworkAppliances.NetworkApplianceActivationToken> NetworkApplianceActivationTokens { get; set; }

        public DbSet<EntityModels.NetworkAppliances.NetworkApplianceLeaseIssuance> NetworkApplianceLeaseIssuances { get; set; }

        public DbSet<EntityModels.NetworkAppliances.NetworkApplianceTelemetrySample> NetworkApplianceTelemetrySamples { get; set; }

        public DbSet<AcsManufacturer> AcsManufacturers { get; set; }
        public DbSet<AcsManufacturerOui> AcsManufacturerOuis { get; set; }
        public DbSet<AcsDeviceProfile> AcsDeviceProfiles { get; set; }

        public DbSet<AcsParameterMapping> AcsParameterMappings { get; set; }

        public DbSet<AcsDevice> AcsDevices { get; set; }

        public DbSet<AcsConfigTemplate> AcsConfigTemplates { get; set; }
        public DbSet<AcsConfigTemplateEntry> AcsConfigTemplateEntries { get; set; }
        public DbSet<AcsDeviceConfigOverride> AcsDeviceConfigOverrides { get; set; }

        public DbSet<AcsVoicePort> AcsVoicePorts { get; set; }

        public DbSet<AcsFirmware> AcsFirmwares { get; set; }

        public DbSet<AcsActionLog> AcsActionLogs { get; set; }

        public DbSet<CpeRouter> CpeRouters { get; set; }

        public DbSet<Order> Orders { get; set; }
        public DbSet<ConnectivityOrder> ConnectivityOrders { get; set; }
        public DbSet<VoiceOrder> VoiceOrders { get; set; }
        public DbSet<SimOrder> SimOrders { get; set; }
        public DbSet<HostingOrder> HostingOrders { get; set; }
        public DbSet<OrderItem> OrderItems { get; set; }
        public DbSet<OrderItemSim> OrderItemSims { get; set; }
        public DbSet<OrderJourneyStep> OrderJourneySteps { get; set; }

        public DbSet<OrderEvent> OrderEvents { get; set; }

        public DbSet<OrderApproval> OrderApprovals { get; set; }

        public DbSet<OrganisationOrderApprovalSettings> OrganisationOrderApprovalSettings { get; set; }

        public DbSet<OrderMetadata> OrderMetadata { get; set; }

        public DbSet<OrderNote> OrderNotes { get; set; }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            // Entity Framework Core raises PendingModelChangesWarning when the current model
            // differs from the latest migration snapshot, and it can treat the warning as an
            // exception when migrations are applied. Ignoring it lets migration run, so a model
            // change with no matching migration is not reported at that point.
            optionsBuilder.ConfigureWarnings(warnings =>
                warnings.Ignore(RelationalEventId.PendingModelChangesWarning));
        }
    }
}
