/*
 * Defines the Entity Framework Core context through which the application reads and writes its
 * relational data. It combines the ASP.NET Core Identity tables inherited from IdentityDbContext
 * with one DbSet per entity type, covering commercial, platform, call routing, voice, retail,
 * network, infrastructure and support data. EF Core builds its model from these DbSet properties,
 * so every type listed here is part of the mapped schema and of any migration generated from it.
 * The constructor takes options from dependency injection, and those options supply the database
 * provider and connection. Queries run through the sets, and the context tracks loaded entities
 * until SaveChanges writes the changes; an instance is not thread-safe, so each unit of work needs
 * its own.
 */
using DataModels;
using DataModels.EntityModels.Commercial;
using DataModels.EntityModels.Platform;
using DataModels.EntityModels.PhoneSystemRouting;
using Microsoft.AspNetCore.Identity.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;
using DataModels.EntityModels.Platform.CallingPoints;
using DataModels.EntityModels.Platform.SystemModules;
using DataModels.EntityModels.Voice;
using DataModels.EntityModels.Retail;
using DataModels.EntityModels.Support;

namespace DataModels.DbContext;

public partial class SqlDbContext : IdentityDbContext<Microsoft.AspNetCore.Identity.IdentityUser>
{
    /// <summary>
    /// The options are typed to SqlDbContext so that a dependency injection registration made for
    /// this context resolves here rather than to another context's options. Passing them to the
    /// base constructor is what gives the context its provider and connection. The body can stay
    /// empty because the DbContext base assigns an instance to every DbSet property that has a
    /// setter during construction.
    /// </summary>
    public SqlDbContext(DbContextOptions<SqlDbContext> options) : base(options)
    {
    }

    /// <summary>
    /// By EF Core convention a set's table name comes from the property name, not the entity type
    /// name, unless the model maps a name explicitly. Renaming any of these properties therefore
    /// changes the table a new migration expects. The public setters are needed because the base
    /// context assigns each set through them when the context is constructed.
    /// </summary>
    public DbSet<DataModels.EntityModels.Commercial.Organisation> Organisations { get; set; }
    public DbSet<DataModels.EntityModels.Commercial.HardwareOrder> HardwareOrders { get; set; }
    public DbSet<DataModels.EntityModels.Commercial.HardwareOrderNote> HardwareOrderNotes { get; set; }
    public DbSet<DataModels.EntityModels.Commercial.HardwareOrderLine> HardwareOrderLines { get; set; }
    public DbSet<DataModels.EntityModels.Commercial.RateCard> RateCards { get; set; }
    /// <summary>
    /// The default table here follows the property name, UpstreamRateCards, not the type name
    /// RateCardUpstream. A query through this set therefore targets UpstreamRateCards unless the
    /// model maps another name.
    /// </summary>
    public DbSet<DataModels.EntityModels.Commercial.RateCardUpstream> UpstreamRateCards { get; set; }
    public DbSet<DataModels.EntityModels.Commercial.CustomerRateCard> CustomerRateCards { get; set; }
    public DbSet<DataModels.EntityModels.Commercial.CallRateCard> CallRateCards { get; set; }
    public DbSet<DataModels.EntityModels.Commercial.OrganisationCallRateCard> OrganisationCallRateCards { get; set; }
    public DbSet<DataModels.EntityModels.Commercial.CallRateCardEntry> CallRateCardEntries { get; set; }
    public DbSet<DataModels.EntityModels.Commercial.CarrierRateSheet> CarrierRateSheets { get; set; }
    public DbSet<DataModels.EntityModels.Commercial.CarrierRateEntry> CarrierRateEntries { get; set; }
    public DbSet<DataModels.EntityModels.Commercial.DestinationGroup> DestinationGroups { get; set; }
    public DbSet<DataModels.EntityModels.Commercial.DestinationGroupMapping> DestinationGroupMappings { get; set; }
    public DbSet<DataModels.EntityModels.Commercial.PriceBook> PriceBooks { get; set; }
    public DbSet<DataModels.EntityModels.Commercial.PriceBookEntry> PriceBookEntries { get; set; }
    public DbSet<DataModels.EntityModels.Commercial.PriceBookEntryOrganisationRestriction> PriceBookEntryOrganisationRestrictions { get; set; }
    public DbSet<DataModels.EntityModels.Commercial.OrganisationPriceBook> OrganisationPriceBooks { get; set; }
    public DbSet<DataModels.EntityModels.Commercial.Addon> Addons { get; set; }
    /// <summary>
    /// Where one of these types derives from another, EF Core's default mapping stores the whole
    /// hierarchy in one table with a discriminator column. A set for a derived type then queries
    /// the base table filtered to that type rather than a table of its own. The same applies to any
    /// other related groups of types listed here.
    /// </summary>
    public DbSet<DataModels.EntityModels.Commercial.SimpleAddon> SimpleAddons { get; set; }
    public DbSet<DataModels.EntityModels.Commercial.IpAddon> IpAddons { get; set; }
    public DbSet<DataModels.EntityModels.Commercial.HardwareAddon> HardwareAddons { get; set; }
    public DbSet<DataModels.EntityModels.Commercial.ManagedRouterAddon> ManagedRouterAddons { get; set; }
    public DbSet<DataModels.EntityModels.Commercial.AddonAvailability> AddonAvailabilities { get; set; }
    public DbSet<DataModels.EntityModels.Commercial.AddonGroup> AddonGroups { get; set; }
    public DbSet<DataModels.EntityModels.Commercial.AddonGroupAvailability> AddonGroupAvailabilities { get; set; }
    /// <summary>
    /// Writing the full namespace fixes which type the set binds to, even though that namespace is
    /// also imported. The meaning stays the same if another imported namespace gains a type with
    /// the same name.
    /// </summary>
    public DbSet<DataModels.EntityModels.Platform.ServiceAddon> ServiceAddons { get; set; }
    public DbSet<DataModels.EntityModels.Platform.SimpleServiceAddon> SimpleServiceAddons { get; set; }
    public DbSet<DataModels.EntityModels.Platform.IpAddressServiceAddon> IpAddressServiceAddons { get; set; }
    public DbSet<DataModels.EntityModels.Platform.HardwareServiceAddon> HardwareServiceAddons { get; set; }
    public DbSet<DataModels.EntityModels.Platform.ManagedRouterServiceAddon> ManagedRouterServiceAddons { get; set; }
    public DbSet<DataModels.EntityModels.Commercial.ServiceProductType> ServiceProductTypes { get; set; }
    public DbSet<DataModels.EntityModels.Commercial.VoiceServiceProductType> VoiceServiceProductTypes { get; set; }
    public DbSet<DataModels.EntityModels.Commercial.ConnectivityServiceProductType> ConnectivityServiceProductTypes { get; set; }
    public DbSet<DataModels.EntityModels.Commercial.HostingServiceProductType> HostingServiceProductTypes { get; set; }
    public DbSet<DataModels.EntityModels.Commercial.SimServiceProductType> SimServiceProductTypes { get; set; }
    public DbSet<DataModels.EntityModels.Commercial.NetworkApplianceServiceProductType> NetworkApplianceServiceProductTypes { get; set; }
    public DbSet<DataModels.EntityModels.Commercial.ServiceProductCarrierMapping> ServiceProductCarrierMappings { get; set; }
    public DbSet<DataModels.EntityModels.Platform.ConnectivityCarrierFttxProduct> ConnectivityCarrierFttxProducts { get; set; }
    public DbSet<DataModels.EntityModels.Commercial.SpendLimit> SpendLimits { get; set; }
    public DbSet<DataModels.EntityModels.Commercial.OrganisationResourceLimit> OrganisationResourceLimits { get; set; }
    public DbSet<DataModels.EntityModels.PhoneSystemRouting.SystemRoutingBlock> SystemRoutingBlocks { get; set; }
    /// <summary>
    /// From here on most types are named without a namespace and resolve through the using
    /// directives. If a type with the same name is added to a second imported namespace, these
    /// lines become ambiguous and compilation stops until they are qualified.
    /// </summary>
    public DbSet<RoutingConnection> RoutingConnections { get; set; }
    public DbSet<EntryPointBlock> EntryPointBlocks { get; set; }
    public DbSet<IvrBlock> IvrBlocks { get; set; }
    public DbSet<TimeOfDayBlock> TimeOfDayBlocks { get; set; }
    public DbSet<QueueBlock> QueueBlocks { get; set; }
    public DbSet<RingGroupBlock> RingGroupBlocks { get; set; }
    public DbSet<AnnouncementBlock> AnnouncementBlocks { get; set; }
    public DbSet<CallingPointBlock> CallingPointBlocks { get; set; }
    public DbSet<HangupBlock> HangupBlocks { get; set; }
    public DbSet<ScriptAppBlock> ScriptAppBlocks { get; set; }
    /// <summary>
    /// These two property names are singular, so their default table names are singular as well.
    /// Changing them to plural to match the neighbouring sets would rename the tables in the next
    /// migration.
    /// </summary>
    public DbSet<SystemRoutingBlockHangup> SystemRoutingBlockHangup { get; set; }
    public DbSet<SystemRoutingBlockTimeOfDay> SystemRoutingBlockTimeOfDay { get; set; }
    public DbSet<Service> Services { get; set; }
    public DbSet<CallingPoint> CallingPoints { get; set; }
    public DbSet<ExtensionVoicemail> ExtensionVoicemails { get; set; }
    public DbSet<SharedVoicemail> SharedVoicemails { get; set; }
    public DbSet<VoicemailUserAccess> VoicemailUserAccess { get; set; }
    public DbSet<AudioPlayoutItem> AudioPlayoutItems { get; set; }
    public DbSet<AiVoiceArtist> AiVoiceArtists { get; set; }
    public DbSet<SystemModule> SystemModules { get; set; }
    public DbSet<CallingPointModule> CallingPointModules { get; set; }
    /// <summary>
    /// InboundNumber is singular, as are PstnNumber and PstnNumberAllocation below. Their default
    /// tables carry those exact names.
    /// </summary>
    public DbSet<InboundNumber> InboundNumber { get; set; }
    public DbSet<PinCheckModule> PinCheckModules { get; set; }
    public DbSet<RingGroupModule> RingGroupModules { get; set; }
    public DbSet<RingGroupMember> RingGroupMembers { get; set; }
    public DbSet<TimeOfDayModule> TimeOfDayModules { get; set; }
    public DbSet<QueueModule> QueueModules { get; set; }
    public DbSet<QueueAgentMembership> QueueAgentMemberships { get; set; }
    public DbSet<QueueCall> QueueCalls { get; set; }
    public DbSet<Ivr> Ivrs { get; set; }
    public DbSet<IvrOption> IvrOptions { get; set; }
    /// <summary>
    /// The Identity base already exposes Users, typed as IdentityUser with string keys. This set is
    /// a separate property. Whether it reaches the same table as Users or a different one depends
    /// on how ApplicationUser relates to IdentityUser in the model.
    /// </summary>
    public DbSet<ApplicationUser> ApplicationUsers { get; set; }
    public DbSet<AccessProfile> AccessProfiles { get; set; }
    /// <summary>
    /// The Identity base also exposes Roles, typed as IdentityRole. ApplicationRoles is a distinct
    /// set, and assigning a user to an Identity role does not by itself add a row here.
    /// </summary>
    public DbSet<DataModels.EntityModels.Platform.ApplicationRole> ApplicationRoles { get; set; }
    public DbSet<OrganisationAccessRestriction> OrganisationAccessRestrictions { get; set; }
    public DbSet<OrganisationAccessRestrictionCleanupLog> OrganisationAccessRestrictionCleanupLogs { get; set; }
    public DbSet<RefreshToken> RefreshTokens { get; set; }
    public DbSet<DataModels.EntityModels.Platform.ApiToken> ApiTokens { get; set; }
    public DbSet<DeviceLogDescription> DeviceLogDescriptions { get; set; }
    public DbSet<Carrier> Carriers { get; set; }
    public DbSet<CarrierSubnet> CarrierSubnets { get; set; }
    public DbSet<CarrierApiIntegration> CarrierApiIntegrations { get; set; }
    public DbSet<ApiCredential> ApiCredentials { get; set; }
    public DbSet<PhoneSystem> PhoneSystems { get; set; }
    /// <summary>
    /// These two singular names map to the tables PstnNumber and PstnNumberAllocation by default.
    /// </summary>
    public DbSet<PstnNumber> PstnNumber { get; set; }
    public DbSet<PstnNumberAllocation> PstnNumberAllocation { get; set; }
    public DbSet<DataModels.EntityModels.Platform.PortOrder> PortOrders { get; set; }

    // Line Usage Meters
    public DbSet<LineUsagePeriod> LineUsagePeriods { get; set; }
    public DbSet<LineUsageAllowance> LineUsageAllowances { get; set; }
    /// <summary>
    /// Each set added here becomes its own entity in the model, so the next migration creates a
    /// table for it. Removing a set drops the type from the model unless another mapped type still
    /// references it through a navigation property.
    /// </summary>
    public DbSet<CallBundle> CallBundles { get; set; }
    public DbSet<CallBundleAllowance> CallBundleAllowances { get; set; }
    public DbSet<AreaCode> AreaCodes { get; set; }
    public DbSet<SimSolution> SimSolutions { get; set; }
    public DbSet<Sim> Sims { get; set; }
    public DbSet<Apn> Apns { get; set; }
    public DbSet<SimCarrierApn> SimCarrierApns { get; set; }
    public DbSet<SimAllocation> SimAllocations { get; set; }
    public DbSet<SimNetworkCoverageProfile> SimNetworkCoverageProfiles { get; set; }
    public DbSet<RetailBrand> RetailBrands { get; set; }
    public DbSet<RetailLead> RetailLeads { get; set; }

    // Retail customer storefront
    public DbSet<RetailCustomer> RetailCustomers { get; set; }
    public DbSet<RetailCustomerCredential> RetailCustomerCredentials { get; set; }
    public DbSet<RetailSsoIdentity> RetailSsoIdentities { get; set; }
    public DbSet<RetailPasskeyCredential> RetailPasskeyCredentials { get; set; }
    public DbSet<RetailRefreshToken> RetailRefreshTokens { get; set; }
    public DbSet<RetailSubscription> RetailSubscriptions { get; set; }
    public DbSet<RetailVoucher> RetailVouchers { get; set; }
    public DbSet<RetailVoucherUsage> RetailVoucherUsages { get; set; }
    public DbSet<RetailCheckoutAttempt> RetailCheckoutAttempts { get; set; }
    public DbSet<RetailWebhookLog> RetailWebhookLogs { get; set; }
    public DbSet<RetailIapReceipt> RetailIapReceipts { get; set; }
    public DbSet<RetailPendingClaim> RetailPendingClaims { get; set; }
    public DbSet<RetailBrandPaymentConfig> RetailBrandPaymentConfigs { get; set; }
    public DbSet<DataModels.EntityModels.Platform.Domain> Domains { get; set; }
    public DbSet<DataModels.EntityModels.Platform.DnsZoneTemplate> DnsZoneTemplates { get; set; }
    public DbSet<DataModels.EntityModels.Platform.DnsRecordTemplate> DnsRecordTemplates { get; set; }

    // VRFs
    public DbSet<Vrf> Vrfs { get; set; }
    /// <summary>
    /// The singular property name makes the default table VrfOrganisationAccess.
    /// </summary>
    public DbSet<VrfOrganisationAccess> VrfOrganisationAccess { get; set; }

    // IP Allocation
    public DbSet<IpAllocation> IpAllocations { get; set; }
    public DbSet<ServiceNetworkProfile> ServiceNetworkProfiles { get; set; }

    // RADIUS Server
    public DbSet<RadiusClient> RadiusClients { get; set; }
    public DbSet<RadiusResponseProfile> RadiusResponseProfiles { get; set; }

    // Network Device Management
    public DbSet<NetworkDevice> NetworkDevices { get; set; }

    // Infrastructure
    public DbSet<Datacentre> Datacentres { get; set; }
    public DbSet<Server> Servers { get; set; }
    public DbSet<ServerRole> ServerRoles { get; set; }
    public DbSet<FunctionApp> FunctionApps { get; set; }
    public DbSet<FunctionAppServer> FunctionAppServers { get; set; }
    public DbSet<TimerFunctionRegistration> TimerFunctionRegistrations { get; set; }
    /// <summary>
    /// TimerExecutionHistory is also singular, so its default table has that exact name.
    /// </summary>
    public DbSet<TimerExecutionHistory> TimerExecutionHistory { get; set; }

    // Broadband Lines
    public DbSet<BroadbandLine> BroadbandLines { get; set; }
    /// <summary>
    /// The table name follows the property, SupplementaryBroadbandCoverageRecords, not the type
    /// name SupplementaryBroadbandCoverage.
    /// </summary>
    public DbSet<SupplementaryBroadbandCoverage> SupplementaryBroadbandCoverageRecords { get; set; }

    // Ethernet Lines
    public DbSet<EthernetLine> EthernetLines { get; set; }

    // Service Pricing
    public DbSet<ServicePricing> ServicePricings { get; set; }
    public DbSet<RecurringItem> RecurringItems { get; set; }
    public DbSet<MeteredService> MeteredServices { get; set; }

    // NNI Association
    public DbSet<CarrierNniInterface> CarrierNniInterfaces { get; set; }
    public DbSet<BroadbandLineNniAssociation> BroadbandLineNniAssociations { get; set; }
    public DbSet<EthernetLineNniAssociation> EthernetLineNniAssociations { get; set; }

    // Hardware Phones
    public DbSet<HardwarePhone> HardwarePhones { get; set; }
    public DbSet<HardwarePhoneLine> HardwarePhoneLines { get; set; }

    // Phone Models
    public DbSet<PhoneModel> PhoneModels { get; set; }

    // Discovered Devices
    public DbSet<DiscoveredDevice> DiscoveredDevices { get; set; }

    // Passkeys (WebAuthn)
    public DbSet<PasskeyCredential> PasskeyCredentials { get; set; }

    // Mobile Devices
    public DbSet<MobileDevice> MobileDevices { get; set; }

    // Mobile App Lines
    public DbSet<MobileAppLine> MobileAppLines { get; set; }

    // Mobile Device Lines
    public DbSet<MobileDeviceLine> MobileDeviceLines { get; set; }

    // Audio Library
    public DbSet<AudioLibraryItem> AudioLibraryItems { get; set; }

    // Extension SSO Refresh Tokens
    public DbSet<ExtensionRefreshToken> ExtensionRefreshTokens { get; set; }

    // SIP Provisioning Tokens
    public DbSet<SipProvisioningToken> SipProvisioningTokens { get; set; }

    // Extension CRM Configuration
    public DbSet<ExtensionCrmConfiguration> ExtensionCrmConfigurations { get; set; }
    public DbSet<ExtensionCrmActivityLog> ExtensionCrmActivityLogs { get; set; }

    // ScriptApp
    public DbSet<ScriptApp> ScriptApps { get; set; }
    public DbSet<ScriptAppModule> ScriptAppModules { get; set; }

    // Shared Directories
    public DbSet<DataModels.EntityModels.Platform.Directories.Directory> Directories { get; set; }
    /// <summary>
    /// The Directories namespace is not among this file's using directives, so each of these types
    /// is written with its full name. If InternalDirectory and ExternalDirectory derive from
    /// Directory, the default hierarchy mapping described above places all three in the Directories
    /// table.
    /// </summary>
    public DbSet<DataModels.EntityModels.Platform.Directories.InternalDirectory> InternalDirectories { get; set; }
    public DbSet<DataModels.EntityModels.Platform.Directories.ExternalDirectory> ExternalDirectories { get; set; }
    public DbSet<DataModels.EntityModels.Platform.Directories.StaticContact> StaticContacts { get; set; }
    public DbSet<DataModels.EntityModels.Platform.Directories.DirectoryMembership> DirectoryMemberships { get; set; }
    public DbSet<DataModels.EntityModels.Platform.Directories.DirectoryAccessPermission> DirectoryAccessPermissions { get; set; }

    // SSO Identity Provider
    public DbSet<DataModels.EntityModels.Platform.SsoProviderIntegration> SsoProviderIntegrations { get; set; }
    /// <summary>
    /// These are named in full as well, which keeps them tied to the Platform namespace regardless
    /// of what else is imported.
    /// </summary>
    public DbSet<DataModels.EntityModels.Platform.SsoGroupMapping> SsoGroupMappings { get; set; }
    public DbSet<DataModels.EntityModels.Platform.SsoTenantDomain> SsoTenantDomains { get; set; }

    // Support Tickets
    public DbSet<Ticket> Tickets { get; set; }
    /// <summary>
    /// Any entity type reachable by a navigation property from a mapped type is also mapped, even
    /// without a set of its own. A set is only needed to query or add that type directly through
    /// the context.
    /// </summary>
    public DbSet<TicketMessage> TicketMessages { get; set; }
    public DbSet<TicketAttachment> TicketAttachments { get; set; }
    public DbSet<TicketLinkedEntity> TicketLinkedEntities { get; set; }
    public DbSet<UpstreamTicket> UpstreamTickets { get; set; }
    public DbSet<UpstreamTicketMessage> UpstreamTicketMessages { get; set; }
    public DbSet<TicketNotificationRecipient> TicketNotificationRecipients { get; set; }
    public DbSet<TicketingIntegration> TicketingIntegrations { get; set; }
    public DbSet<CannedResponse> CannedResponses { get; set; }
    public DbSet<TicketTaggedUser> TicketTaggedUsers { get; set; }
    /// <summary>
    /// Resource is a short, common type name, so it resolves through the imported namespaces. It is
    /// the most likely name here to become ambiguous if another imported namespace defines a type
    /// of the same name.
    /// </summary>
    public DbSet<Resource> Resources { get; set; }
    public DbSet<ResourcePropagation> ResourcePropagations { get; set; }

    // Dashboard Preferences
    public DbSet<UserDashboardPreference> UserDashboardPreferences { get; set; }

    // Notification Subscriptions
    public DbSet<NotificationSubscription> NotificationSubscriptions { get; set; }

    // Trunk Groups
    public DbSet<TrunkGroup> TrunkGroups { get; set; }
    /// <summary>
    /// Queries composed on any of these sets are translated to SQL and run only when they are
    /// enumerated or materialised. The entities returned are tracked by this context instance until
    /// it is disposed.
    /// </summary>
    public DbSet<TrunkGroupMember> TrunkGroupMembers { get; set; }
    public DbSet<OrganisationPermittedTrunkGroup> OrganisationPermittedTrunkGroups { get; set; }

    // Customer SIP Trunks
    public DbSet<CustomerSipTrunk> CustomerSipTrunks { get; set; }

    // Destination barring rules
    public DbSet<DestinationBarringRule> DestinationBarringRules { get; set; }
}
