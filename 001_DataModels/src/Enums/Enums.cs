/*
 * Declares the integer-backed enums and string constants used across the data models:
 * notifications, orders and order journeys, numbering, IP and network equipment, carriers, and
 * call audio. Labels come from two different attributes. Some enums use DataAnnotations
 * Display(Name = ...), others use ComponentModel Description(...), and several have neither, so
 * code that reads a label must look for the attribute a given enum uses and fall back to the
 * member name. Every enum member has an explicit value, so integer casts and numeric storage see
 * those numbers, not declaration order. NotificationType members also carry a
 * NotificationCategoryAttribute that links each one to a NotificationCategory and its flags.
 */
namespace DataModels.Enums
{
    /// <summary>
    /// Categories step by ten from 10 to 60 and none is 0, so default(NotificationCategory) names
    /// no member. A NotificationType's category is read from its attribute, not worked out from its
    /// own number.
    /// </summary>
    public enum NotificationCategory
    {
        [System.ComponentModel.DataAnnotations.Display(Name = "Ordering")]
        Ordering = 10,

        [System.ComponentModel.DataAnnotations.Display(Name = "Voice Services")]
        VoiceServices = 20,

        [System.ComponentModel.DataAnnotations.Display(Name = "Security")]
        Security = 30,

        [System.ComponentModel.DataAnnotations.Display(Name = "Billing")]
        Billing = 40,

        [System.ComponentModel.DataAnnotations.Display(Name = "Platform")]
        Platform = 50,

        [System.ComponentModel.DataAnnotations.Display(Name = "Support")]
        Support = 60
    }

    /// <summary>
    /// Each member pairs a Display label with a NotificationCategoryAttribute whose positional
    /// arguments are category, description, isOperational and requiredPermissions, in that order.
    /// Inside this namespace the bare name NotificationCategory is the enum above, so the attribute
    /// is written with its full namespace path. Values are grouped in hundreds under the headings,
    /// but only loosely: NumberPortingUpdate is 300 under Voice Services and ServiceDisruption is
    /// 301 under Platform. Code must therefore take the category from the attribute, not from value
    /// / 100. No member is 0.
    /// </summary>
    public enum NotificationType
    {
        // ---- Ordering ------------------------------------------------------
        [System.ComponentModel.DataAnnotations.Display(Name = "New Order Placed")]
        [DataModels.Attributes.NotificationCategory(DataModels.Enums.NotificationCategory.Ordering, "A new order has been placed")]
        NewOrderPlaced = 1,

        [System.ComponentModel.DataAnnotations.Display(Name = "Order Progress Update")]
        [DataModels.Attributes.NotificationCategory(DataModels.Enums.NotificationCategory.Ordering, "An order has progressed")]
        OrderProgressUpdate = 2,

        [System.ComponentModel.DataAnnotations.Display(Name = "Order Completed")]
        [DataModels.Attributes.NotificationCategory(DataModels.Enums.NotificationCategory.Ordering, "An order has been completed")]
        OrderCompletion = 3,

        /// <summary>
        /// The third argument, true, sets IsOperational. ServiceDisruption is the only other member
        /// that passes true; every other member leaves it false. The attribute constructor turns an
        /// omitted requiredPermissions into an empty array, so RequiredPermissions is never null
        /// here. Only FirstUserSignIn passes one, the single string platform.auth.users.manage. No
        /// member sets the named OrgScopeOnly or RequiredRoles properties, so they stay false and
        /// null throughout.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Display(Name = "New Order Authorisation Required")]
        [DataModels.Attributes.NotificationCategory(DataModels.Enums.NotificationCategory.Ordering, "An order requires authorisation", true)]
        NewOrderAuthorisation = 4,

        [System.ComponentModel.DataAnnotations.Display(Name = "Order Note Added")]
        [DataModels.Attributes.NotificationCategory(DataModels.Enums.NotificationCategory.Ordering, "A note has been added to an order")]
        OrderNoteAdded = 5,

        // ---- Security ------------------------------------------------------
        [System.ComponentModel.DataAnnotations.Display(Name = "First User Sign-In")]
        [DataModels.Attributes.NotificationCategory(DataModels.Enums.NotificationCategory.Security, "A user has signed in for the first time", false, new[] { "platform.auth.users.manage" })]
        FirstUserSignIn = 100,

        // ---- Billing ---------------------------------------------------------
        [System.ComponentModel.DataAnnotations.Display(Name = "Credit Limit Warning")]
        [DataModels.Attributes.NotificationCategory(DataModels.Enums.NotificationCategory.Billing, "A credit limit warning has been triggered")]
        CreditLimitWarning = 200,

        [System.ComponentModel.DataAnnotations.Display(Name = "Payment Failed")]
        [DataModels.Attributes.NotificationCategory(DataModels.Enums.NotificationCategory.Billing, "A payment has failed")]
        PaymentFailed = 201,

        // ---- Voice Services ------------------------------------------------
        [System.ComponentModel.DataAnnotations.Display(Name = "Number Porting Update")]
        [DataModels.Attributes.NotificationCategory(DataModels.Enums.NotificationCategory.VoiceServices, "A number porting request has been updated")]
        NumberPortingUpdate = 300,

        // ---- Platform ------------------------------------------------------
        [System.ComponentModel.DataAnnotations.Display(Name = "Service Disruption")]
        [DataModels.Attributes.NotificationCategory(DataModels.Enums.NotificationCategory.Platform, "A service disruption has been reported", true)]
        ServiceDisruption = 301,

        // ---- Support -------------------------------------------------------
        [System.ComponentModel.DataAnnotations.Display(Name = "All Ticket Updates")]
        [DataModels.Attributes.NotificationCategory(DataModels.Enums.NotificationCategory.Support, "Any update to a support ticket, including tickets you are not involved in")]
        AllTicketUpdates = 400
    }

    /// <summary>
    /// Off is 0, so default(NotificationSubscriptionScope) and any integer read back as 0 both mean
    /// Off. The two active scopes ascend, so MyOrganisationAndSubOrgs (2) compares greater than
    /// MyOrganisationOnly (1).
    /// </summary>
    public enum NotificationSubscriptionScope
    {
        [System.ComponentModel.DataAnnotations.Display(Name = "Off")]
        Off = 0,

        [System.ComponentModel.DataAnnotations.Display(Name = "My Org Only")]
        MyOrganisationOnly = 1,

        [System.ComponentModel.DataAnnotations.Display(Name = "My Org and Sub-Orgs")]
        MyOrganisationAndSubOrgs = 2
    }

    /// <summary>
    /// DevicePlatform and PushProvider both use 1 and 2 (iOS and APNS, Android and FCM), but
    /// nothing in these declarations ties a value of one to a value of the other.
    /// </summary>
    public enum DevicePlatform
    {
        [System.ComponentModel.Description("iOS")]
        iOS = 1,

        [System.ComponentModel.Description("Android")]
        Android = 2
    }

    public enum PushProvider
    {
        [System.ComponentModel.Description("Apple Push Notification Service")]
        APNS = 1,

        [System.ComponentModel.Description("Firebase Cloud Messaging")]
        FCM = 2
    }

    public enum RecordingAccessType
    {
        [System.ComponentModel.Description("Stream")]
        Stream = 1,

        [System.ComponentModel.Description("Download")]
        Download = 2
    }

    /// <summary>
    /// Values equal the protocol version, so (int)IpAddressVersion.IPv6 is 6 and a raw 4 or 6 casts
    /// straight to the matching member. Any other integer, such as 5, still casts without error but
    /// gives an unnamed value, for which Enum.IsDefined returns false.
    /// </summary>
    public enum IpAddressVersion
    {
        IPv4 = 4,
        IPv6 = 6
    }

    /// <summary>
    /// Values are spaced by family: 0 to 3 for the basic types, 10 and 11 for the FTTx pair, then
    /// 20 and 30. General is 0, so an allocation whose type is never set reads as General.
    /// </summary>
    public enum IpAllocationType
    {
        [System.ComponentModel.Description("General")]
        General = 0,

        [System.ComponentModel.Description("Host")]
        Host = 1,

        [System.ComponentModel.Description("Gateway")]
        Gateway = 2,

        [System.ComponentModel.Description("Solution")]
        Solution = 3,

        [System.ComponentModel.Description("FTTx Primary")]
        FttxPrimary = 10,

        [System.ComponentModel.Description("FTTx WAN Link")]
        FttxWanLink = 11,

        [System.ComponentModel.Description("Additional Route")]
        AdditionalRoute = 20,

        [System.ComponentModel.Description("SIM Host")]
        SimHost = 30
    }

    /// <summary>
    /// Numbering starts at 1, so default(IpAllocationStatus) is 0 and is not a named status. An
    /// allocation counts as Available only when that value is set explicitly.
    /// </summary>
    public enum IpAllocationStatus
    {
        [System.ComponentModel.Description("Available")]
        Available = 1,

        [System.ComponentModel.Description("Allocated")]
        Allocated = 2,

        [System.ComponentModel.Description("Reserved")]
        Reserved = 3,

        [System.ComponentModel.Description("Deprecated")]
        Deprecated = 4
    }

    public enum NetworkDeviceVendor
    {
        [System.ComponentModel.Description("Cisco")]
        Cisco = 1,

        [System.ComponentModel.Description("Juniper Networks")]
        Juniper = 2,

        [System.ComponentModel.Description("FireBrick")]
        FireBrick = 3
    }

    /// <summary>
    /// JuniperBng (4) and JuniperBngDhcp (5) are separate client types, told apart only by name and
    /// value.
    /// </summary>
    public enum NasClientType
    {
        [System.ComponentModel.Description("TalkTalk LAC")]
        TalkTalkLac = 1,

        [System.ComponentModel.Description("FibreBrick LNS")]
        FibreBrickLns = 2,

        [System.ComponentModel.Description("BICS SIM")]
        BicsSim = 3,

        [System.ComponentModel.Description("Juniper BNG")]
        JuniperBng = 4,

        [System.ComponentModel.Description("Juniper BNG DHCP")]
        JuniperBngDhcp = 5
    }

    /// <summary>
    /// ON is declared first, but OFF holds 0, so default(OnOffInheritEnum) is OFF, not INHERIT.
    /// INHERIT is 10 and its Description is Default, so a label built from the Description shows
    /// Default while the member name stays INHERIT.
    /// </summary>
    public enum OnOffInheritEnum
    {
        [System.ComponentModel.Description("On")]
        ON = 1,

        [System.ComponentModel.Description("Off")]
        OFF = 0,

        [System.ComponentModel.Description("Default")]
        INHERIT = 10
    }

    public enum InboundRoutingMode
    {
        [System.ComponentModel.Description("DDI as Username")]
        DdiAsUsername = 1,

        [System.ComponentModel.Description("Static Username")]
        StaticUsername = 2
    }

    public enum CliPresentationMode
    {
        [System.ComponentModel.Description("Any Number")]
        AnyNumber = 1,

        [System.ComponentModel.Description("Own Numbers Only")]
        OwnNumbersOnly = 2,

        [System.ComponentModel.Description("Verified Pool")]
        VerifiedPool = 3
    }

    /// <summary>
    /// Voicemail holds 0, so default(ClosedHoursAction) sends callers to voicemail.
    /// </summary>
    public enum ClosedHoursAction
    {
        [System.ComponentModel.Description("Send to Voicemail")]
        Voicemail = 0,

        [System.ComponentModel.Description("Hang up (with announcement)")]
        HangupWithAnnouncement = 1,

        [System.ComponentModel.Description("Hang up (without announcement)")]
        HangupWithoutAnnouncement = 2
    }

    /// <summary>
    /// Main is 0 and so is the default; the other dashboards run from 1 to 4 in declaration order.
    /// </summary>
    public enum DashboardType
    {
        [System.ComponentModel.Description("Main Dashboard")]
        Main = 0,

        [System.ComponentModel.Description("Voice Dashboard")]
        Voice = 1,

        [System.ComponentModel.Description("Platform Dashboard")]
        Platform = 2,

        [System.ComponentModel.Description("IoT Dashboard")]
        IoT = 3,

        [System.ComponentModel.Description("Connectivity Dashboard")]
        Connectivity = 4
    }

    /// <summary>
    /// NumberType and NumberStatus both start at 1, so their default value 0 names no member.
    /// </summary>
    public enum NumberType
    {
        [System.ComponentModel.Description("Geographic")]
        Geographic = 1,

        [System.ComponentModel.Description("Non-Geographic")]
        NonGeographic = 2,

        [System.ComponentModel.Description("Freephone")]
        Freephone = 3,

        [System.ComponentModel.Description("Mobile")]
        Mobile = 4,

        [System.ComponentModel.Description("Premium Rate")]
        Premium = 5
    }

    public enum NumberStatus
    {
        [System.ComponentModel.Description("Available")]
        Available = 1,

        [System.ComponentModel.Description("Allocated")]
        Allocated = 2,

        [System.ComponentModel.Description("Porting In")]
        PortingIn = 3,

        [System.ComponentModel.Description("Porting Out")]
        PortingOut = 4,

        [System.ComponentModel.Description("Quarantine")]
        Quarantine = 5,

        [System.ComponentModel.Description("Reserved")]
        Reserved = 6
    }

    /// <summary>
    /// None is 0, so the default hold music class is silence. Unlike most enums here, each
    /// Description is a sentence about the music rather than a short label.
    /// </summary>
    public enum MoHClass
    {
        [System.ComponentModel.Description("No music - silence while on hold")]
        None = 0,

        [System.ComponentModel.Description("Light classical and orchestral pieces")]
        Classical = 1,

        [System.ComponentModel.Description("Soft jazz and easy listening")]
        Jazz = 2,

        [System.ComponentModel.Description("Calm, ambient soundscapes for a relaxing experience")]
        Relaxing = 3,

        [System.ComponentModel.Description("Upbeat, positive music for an energetic feel")]
        Energetic = 4,

        [System.ComponentModel.Description("Modern pop and contemporary tracks")]
        Contemporary = 5,

        [System.ComponentModel.Description("Acoustic guitar and soft instrumental")]
        Acoustic = 6,

        [System.ComponentModel.Description("Electronic ambient and lounge music")]
        Electronic = 7,

        [System.ComponentModel.Description("Professional corporate-style background music")]
        Corporate = 8,

        [System.ComponentModel.Description("Festive holiday and seasonal music")]
        Holiday = 9
    }

    /// <summary>
    /// Organisation kinds use 1 to 5 in declaration order; 0 names no member.
    /// </summary>
    public enum OrganisationType
    {
        [System.ComponentModel.Description("Master Distributor")]
        MasterDistributor = 1,

        [System.ComponentModel.Description("Reseller/VAR")]
        Reseller = 2,

        [System.ComponentModel.Description("Sub-Reseller")]
        SubReseller = 3,

        [System.ComponentModel.Description("End Customer")]
        Customer = 4,

        [System.ComponentModel.Description("Internal/House Account")]
        Internal = 5
    }

    public enum PackageScope
    {
        [System.ComponentModel.Description("Extension Level")]
        Extension = 1,

        [System.ComponentModel.Description("System Level")]
        System = 2,

        [System.ComponentModel.Description("Customer Level")]
        Customer = 3
    }

    public enum PackageType
    {
        [System.ComponentModel.Description("Unlimited")]
        Unlimited = 1,

        [System.ComponentModel.Description("Bundle")]
        Bundle = 2,

        [System.ComponentModel.Description("Pay As You Go")]
        PayAsYouGo = 3
    }

    public enum PbxTier
    {
        [System.ComponentModel.Description("Basic PBX")]
        Basic = 1,

        [System.ComponentModel.Description("Advanced PBX")]
        Advanced = 2
    }

    /// <summary>
    /// Values are this enum's own 1 to 3, not the ISO 4217 numeric codes; only the member names
    /// match the ISO three-letter codes.
    /// </summary>
    public enum Currency
    {
        [System.ComponentModel.Description("British Pound")]
        GBP = 1,

        [System.ComponentModel.Description("US Dollar")]
        USD = 2,

        [System.ComponentModel.Description("Euro")]
        EUR = 3
    }

    /// <summary>
    /// Member names are upper case, so ToString gives SEQUENCE or RINGALL, while the Description
    /// gives Sequential or Ring All.
    /// </summary>
    public enum RingStrategy
    {
        [System.ComponentModel.Description("Sequential")]
        SEQUENCE = 1,

        [System.ComponentModel.Description("Ring All")]
        RINGALL = 2
    }

    /// <summary>
    /// Discovered holds 0, so a sensor whose state was never set reads as Discovered, not as
    /// pending or rejected.
    /// </summary>
    public enum SensorDiscoveryState
    {
        [System.ComponentModel.Description("Discovered")]
        Discovered = 0,

        [System.ComponentModel.Description("Pending Approval")]
        PendingApproval = 1,

        [System.ComponentModel.Description("Approved")]
        Approved = 2,

        [System.ComponentModel.Description("Rejected")]
        Rejected = 3,

        [System.ComponentModel.Description("Offline")]
        Offline = 4
    }

    public enum PlatformRegion
    {
        [System.ComponentModel.Description("United Kingdom")]
        UK = 1,

        [System.ComponentModel.Description("European Union")]
        EU = 2,

        [System.ComponentModel.Description("United States")]
        US = 3,

        [System.ComponentModel.Description("Asia Pacific")]
        APAC = 4
    }

    public enum DomainStatus
    {
        [System.ComponentModel.Description("Pending Verification")]
        PendingVerification = 1,

        [System.ComponentModel.Description("Active")]
        Active = 2,

        [System.ComponentModel.Description("Suspended")]
        Suspended = 3
    }

    /// <summary>
    /// Values are this enum's own 1 to 6 sequence, not DNS resource record type codes. A is 1 in
    /// both, but in DNS AAAA is 28 and MX is 15, so these values cannot be used as DNS type
    /// numbers.
    /// </summary>
    public enum DnsRecordType
    {
        [System.ComponentModel.Description("A Record")]
        A = 1,

        [System.ComponentModel.Description("AAAA Record")]
        AAAA = 2,

        [System.ComponentModel.Description("CNAME Record")]
        CNAME = 3,

        [System.ComponentModel.Description("SRV Record")]
        SRV = 4,

        [System.ComponentModel.Description("TXT Record")]
        TXT = 5,

        [System.ComponentModel.Description("MX Record")]
        MX = 6
    }

    /// <summary>
    /// This enum has no label attributes. NotProvisioned is 0, so default(ProvisioningStatus) means
    /// not provisioned.
    /// </summary>
    public enum ProvisioningStatus
    {
        NotProvisioned = 0,
        Provisioned = 1,
        Failed = 2,
        PendingRemoval = 3
    }

    /// <summary>
    /// Values ascend in declaration order, and AwaitingApproval is declared last as 7, so sorting
    /// or comparing by value does not put it next to Submitted. 0 names no member.
    /// </summary>
    public enum OrderStatus
    {
        [System.ComponentModel.DataAnnotations.Display(Name = "Draft")]
        Draft = 1,

        [System.ComponentModel.DataAnnotations.Display(Name = "Submitted")]
        Submitted = 2,

        [System.ComponentModel.DataAnnotations.Display(Name = "In Progress")]
        InProgress = 3,

        [System.ComponentModel.DataAnnotations.Display(Name = "Completed")]
        Completed = 4,

        [System.ComponentModel.DataAnnotations.Display(Name = "Cancelled")]
        Cancelled = 5,

        [System.ComponentModel.DataAnnotations.Display(Name = "Failed")]
        Failed = 6,

        [System.ComponentModel.DataAnnotations.Display(Name = "Awaiting Approval")]
        AwaitingApproval = 7
    }

    /// <summary>
    /// Numbered separately from OrderStatus: InProgress is 2 here and 3 there, and Completed is 3
    /// here and 4 there, so a step status cannot be cast to an order status by value.
    /// WaitingApproval (6) and AwaitingAction (7) are distinct states.
    /// </summary>
    public enum JourneyStepStatus
    {
        [System.ComponentModel.DataAnnotations.Display(Name = "Pending")]
        Pending = 1,

        [System.ComponentModel.DataAnnotations.Display(Name = "In Progress")]
        InProgress = 2,

        [System.ComponentModel.DataAnnotations.Display(Name = "Completed")]
        Completed = 3,

        [System.ComponentModel.DataAnnotations.Display(Name = "Failed")]
        Failed = 4,

        [System.ComponentModel.DataAnnotations.Display(Name = "Skipped")]
        Skipped = 5,

        [System.ComponentModel.DataAnnotations.Display(Name = "Waiting for Approval")]
        WaitingApproval = 6,

        [System.ComponentModel.DataAnnotations.Display(Name = "Action Required")]
        AwaitingAction = 7,

        [System.ComponentModel.DataAnnotations.Display(Name = "Blocked")]
        Blocked = 8
    }

    /// <summary>
    /// Holds journey order-type names as string constants grouped by product area, not as an enum.
    /// Because they are const, their values are copied into calling assemblies at compile time.
    /// Changing one therefore takes effect in those assemblies only after they are rebuilt.
    /// </summary>
    public static class JourneyOrderTypes
    {
        public static class Voice
        {
            public const string NewNumber = "NewNumber";
            public const string Porting = "Porting";
        }

        /// <summary>
        /// Sim.Standard and Hosting.Standard are both the string Standard, so a stored order-type
        /// string alone does not tell which area it belongs to. It has to be read together with the
        /// product area.
        /// </summary>
        public static class Sim
        {
            public const string Standard = "Standard";
        }

        public static class Hosting
        {
            public const string Standard = "Standard";
        }

        public static class Connectivity
        {
            public const string FttxNewInstall = "FttxNewInstall";
            public const string FttxMigration = "FttxMigration";
            public const string EthernetDiaNewInstall = "EthernetDiaNewInstall";
        }
    }

    /// <summary>
    /// Values run from 1 to 5 in declaration order; 0 names no member.
    /// </summary>
    public enum ProductArea
    {
        [System.ComponentModel.Description("Voice")]
        Voice = 1,

        [System.ComponentModel.Description("Connectivity")]
        Connectivity = 2,

        [System.ComponentModel.Description("Hosting & Domains")]
        HostingAndDomains = 3,

        [System.ComponentModel.Description("SIMs")]
        Sims = 4,

        [System.ComponentModel.Description("Network Appliances")]
        NetworkAppliances = 5
    }

    // ---------- Network Appliances ----------

    public enum NetworkApplianceProduct
    {
        /// <summary>
        /// From here the network appliance enums carry no label attributes, so the member name is
        /// all that ToString or a display can show.
        /// </summary>
        LandaviaBng = 1,
        LandaviaCgn = 2
    }

    public enum NetworkApplianceInstanceRole
    {
        Primary = 1,
        Standby = 2,
        Lab = 3
    }

    public enum NetworkApplianceInstanceStatus
    {
        Active = 1,
        Retired = 2
    }

    public enum NetworkApplianceActivationTokenStatus
    {
        Unused = 1,
        Consumed = 2,
        Expired = 3
    }

    public enum NetworkApplianceLeaseChannel
    {
        Online = 1,
        Offline = 2
    }

    /// <summary>
    /// Neither meter is 0, so default(NetworkApplianceMeter) names no meter.
    /// </summary>
    public enum NetworkApplianceMeter
    {
        Sessions = 1,
        CgnSubscribers = 2
    }

    public enum NetworkApplianceTelemetryMode
    {
        Full = 1,
        Minimal = 2
    }

    /// <summary>
    /// Values equal the layer number, so (int)NetworkLayer.Layer3 is 3.
    /// </summary>
    public enum NetworkLayer
    {
        Layer2 = 2,
        Layer3 = 3
    }

    public enum NniAssociationRole
    {
        Delivery = 1,
        Handoff = 2
    }

    /// <summary>
    /// Unknown holds 0, so an unset scope is kept apart from both Global and ServiceArea.
    /// </summary>
    public enum RoleServiceAreaScope
    {
        Unknown = 0,
        Global = 1,
        ServiceArea = 2
    }

    /// <summary>
    /// Neither General (5) nor Other (6) is 0; default(ResourceCategory) names no member.
    /// </summary>
    public enum ResourceCategory
    {
        Billing = 1,
        Support = 2,
        Voice = 3,
        Broadband = 4,
        General = 5,
        Other = 6
    }

    /// <summary>
    /// Unknown is 0. The cellular members use their generation number, so
    /// (int)NetworkType.Cellular4G is 4, while Wifi (1) and Ethernet (6) are plain codes.
    /// </summary>
    public enum NetworkType
    {
        Unknown = 0,
        Wifi = 1,
        Cellular2G = 2,
        Cellular3G = 3,
        Cellular4G = 4,
        Cellular5G = 5,
        Ethernet = 6
    }

    // ---------- Orders ----------

    public enum OrderType
    {
        [System.ComponentModel.DataAnnotations.Display(Name = "New")]
        New = 1,

        [System.ComponentModel.DataAnnotations.Display(Name = "Modify")]
        Modify = 2,

        [System.ComponentModel.DataAnnotations.Display(Name = "Cease")]
        Cease = 3
    }

    /// <summary>
    /// Values are grouped by tens to follow the headings: 1 to 5, then the 10s, 20s, 30s and 40s,
    /// so CarrierRejected at 32 sits with the other carrier events. Each group has gaps, so a new
    /// member can join a group without renumbering existing ones.
    /// </summary>
    public enum OrderEventType
    {
        // Order lifecycle
        [System.ComponentModel.DataAnnotations.Display(Name = "Order Created")]
        OrderCreated = 1,

        [System.ComponentModel.DataAnnotations.Display(Name = "Order Submitted")]
        OrderSubmitted = 2,

        [System.ComponentModel.DataAnnotations.Display(Name = "Order Completed")]
        OrderCompleted = 3,

        [System.ComponentModel.DataAnnotations.Display(Name = "Order Cancelled")]
        OrderCancelled = 4,

        [System.ComponentModel.DataAnnotations.Display(Name = "Order Failed")]
        OrderFailed = 5,

        // Step execution
        [System.ComponentModel.DataAnnotations.Display(Name = "Step Started")]
        StepStarted = 10,

        [System.ComponentModel.DataAnnotations.Display(Name = "Step Completed")]
        StepCompleted = 11,

        [System.ComponentModel.DataAnnotations.Display(Name = "Step Failed")]
        StepFailed = 12,

        // User actions
        [System.ComponentModel.DataAnnotations.Display(Name = "Appointment Selected")]
        AppointmentSelected = 20,

        [System.ComponentModel.DataAnnotations.Display(Name = "Appointment Booked")]
        AppointmentBooked = 21,

        [System.ComponentModel.DataAnnotations.Display(Name = "Order Data Updated")]
        OrderDataUpdated = 22,

        [System.ComponentModel.DataAnnotations.Display(Name = "Note Added")]
        NoteAdded = 23,

        // Carrier events
        [System.ComponentModel.DataAnnotations.Display(Name = "Carrier Status Update")]
        CarrierStatusUpdate = 30,

        [System.ComponentModel.DataAnnotations.Display(Name = "Carrier Confirmed")]
        CarrierConfirmed = 31,

        [System.ComponentModel.DataAnnotations.Display(Name = "Carrier Rejected")]
        CarrierRejected = 32,

        // Authorisation & approval events
        [System.ComponentModel.DataAnnotations.Display(Name = "Approval Requested")]
        ApprovalRequested = 40,

        [System.ComponentModel.DataAnnotations.Display(Name = "Approval Granted")]
        ApprovalGranted = 41,

        [System.ComponentModel.DataAnnotations.Display(Name = "Approval Rejected")]
        ApprovalRejected = 42,

        [System.ComponentModel.DataAnnotations.Display(Name = "Approval Auto-Granted")]
        ApprovalAutoGranted = 43
    }

    public enum OrderEventSource
    {
        [System.ComponentModel.DataAnnotations.Display(Name = "User")]
        User = 1,

        [System.ComponentModel.DataAnnotations.Display(Name = "System")]
        System = 2,

        [System.ComponentModel.DataAnnotations.Display(Name = "Carrier")]
        Carrier = 3,

        [System.ComponentModel.DataAnnotations.Display(Name = "Webhook")]
        Webhook = 4,

        [System.ComponentModel.DataAnnotations.Display(Name = "Polling Job")]
        PollingJob = 5
    }

    /// <summary>
    /// General holds 0, so a note whose type is never set counts as General.
    /// </summary>
    public enum OrderNoteType
    {
        [System.ComponentModel.DataAnnotations.Display(Name = "General")]
        General = 0,

        [System.ComponentModel.DataAnnotations.Display(Name = "Exception")]
        Exception = 1,

        [System.ComponentModel.DataAnnotations.Display(Name = "Log")]
        Log = 2,

        [System.ComponentModel.DataAnnotations.Display(Name = "Carrier")]
        Carrier = 3
    }

    /// <summary>
    /// Keys are grouped by hundreds per product: 100s for FTTx, 200s for voice and SingleLine, 300s
    /// for Ethernet DIA, and 900s for general keys. The Ethernet block is declared before the 200s.
    /// Some keys also set ShortName, which DisplayAttribute returns from GetShortName; for keys
    /// without one, that call falls back to Name.
    /// </summary>
    public enum OrderMetadataKey
    {
        // FTTx metadata keys
        [System.ComponentModel.DataAnnotations.Display(Name = "Availability Check Reference", Description = "The reference number from the carrier's availability check (e.g., Zen availability reference)")]
        FttxAvailabilityCheckReference = 100,

        /// <summary>
        /// Labels repeat across products. FttxCarrierOrderReference and EthCarrierOrderReference
        /// are both Carrier Order Reference with ShortName Ref, and FttxCarrierServiceReference
        /// also uses Ref, so a lookup by label or short name is ambiguous. Key lookups should go by
        /// member or value.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Display(Name = "Carrier Product Code", ShortName = "Prod", Description = "The product code/SKU from the carrier for the ordered product")]
        FttxCarrierProductCode = 101,

        [System.ComponentModel.DataAnnotations.Display(Name = "Carrier Order Reference", ShortName = "Ref", Description = "The reference number provided by the carrier for this order")]
        FttxCarrierOrderReference = 102,

        [System.ComponentModel.DataAnnotations.Display(Name = "Installation Appointment Slot", ShortName = "Slot", Description = "The date and time slot for the installation appointment")]
        FttxInstallationAppointmentSlot = 103,

        [System.ComponentModel.DataAnnotations.Display(Name = "Appointment Reservation Reference", Description = "The reservation reference provided by the carrier for the appointment")]
        FttxAppointmentReservationReference = 104,

        [System.ComponentModel.DataAnnotations.Display(Name = "Expected Completion Date", ShortName = "Expected", Description = "The expected date when the service will be activated")]
        FttxExpectedCompletionDate = 105,

        [System.ComponentModel.DataAnnotations.Display(Name = "Installation Instructions", Description = "Special instructions for the installation engineer")]
        FttxInstallationInstructions = 106,

        [System.ComponentModel.DataAnnotations.Display(Name = "Site Contact Name", Description = "Name of the contact person at the installation site")]
        FttxSiteContactName = 107,

        [System.ComponentModel.DataAnnotations.Display(Name = "Site Contact Phone", Description = "Phone number of the contact person at the installation site")]
        FttxSiteContactPhone = 108,

        [System.ComponentModel.DataAnnotations.Display(Name = "Survey Appointment Slot", ShortName = "Survey Slot", Description = "The date and time slot for the site survey appointment")]
        FttxSurveyAppointmentSlot = 109,

        [System.ComponentModel.DataAnnotations.Display(Name = "Carrier Service Reference", ShortName = "Ref", Description = "The service reference number provided by the carrier after activation")]
        FttxCarrierServiceReference = 110,

        [System.ComponentModel.DataAnnotations.Display(Name = "UPRN", Description = "Unique Property Reference Number for the installation address")]
        FttxUprn = 111,

        [System.ComponentModel.DataAnnotations.Display(Name = "GALK", Description = "Geographic Address Lookup Key - carrier-specific address reference")]
        FttxGalk = 112,

        [System.ComponentModel.DataAnnotations.Display(Name = "District Code", Description = "District/area code for the installation address")]
        FttxDistrictCode = 113,

        [System.ComponentModel.DataAnnotations.Display(Name = "VLAN", ShortName = "VLAN", Description = "VLAN ID for on-net NNI service delivery")]
        FttxVlan = 114,

        [System.ComponentModel.DataAnnotations.Display(Name = "ONT Serial", ShortName = "ONT", Description = "ONT serial number from the carrier")]
        FttxOntSerial = 115,

        // Ethernet DIA metadata keys
        [System.ComponentModel.DataAnnotations.Display(Name = "Carrier Order Reference", ShortName = "Ref", Description = "The carrier's order reference for the Ethernet circuit")]
        EthCarrierOrderReference = 300,

        [System.ComponentModel.DataAnnotations.Display(Name = "Carrier Circuit Reference", Description = "The carrier's circuit reference for the Ethernet circuit")]
        EthCarrierCircuitReference = 301,

        [System.ComponentModel.DataAnnotations.Display(Name = "Site Survey Date", ShortName = "Survey", Description = "Date of the site survey for the Ethernet circuit installation")]
        EthSiteSurveyDate = 302,

        [System.ComponentModel.DataAnnotations.Display(Name = "Fit & Test Date", ShortName = "F&T", Description = "Date of the fit & test appointment for the Ethernet circuit")]
        EthFitAndTestDate = 303,

        [System.ComponentModel.DataAnnotations.Display(Name = "Circuit Reference", ShortName = "Circuit", Description = "Final circuit reference for the Ethernet circuit after fit & test")]
        EthCircuitReference = 304,

        // SingleLine metadata keys
        [System.ComponentModel.DataAnnotations.Display(Name = "Porting Request Reference", Description = "Reference number for the number porting request")]
        VoicePortingReference = 200,

        /// <summary>
        /// VoicePortingReference (200) and SingleLinePortReference (203) are different keys, so
        /// reading one does not find a value stored under the other.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Display(Name = "SingleLine Allocated Number", Description = "Phone number allocated for SingleLine service")]
        SingleLineAllocatedNumber = 201,

        [System.ComponentModel.DataAnnotations.Display(Name = "SingleLine Porting Number", Description = "Existing phone number being ported to SingleLine service")]
        SingleLinePortingNumber = 202,

        [System.ComponentModel.DataAnnotations.Display(Name = "SingleLine Port Reference", Description = "Reference number for the SingleLine number port request")]
        SingleLinePortReference = 203,

        [System.ComponentModel.DataAnnotations.Display(Name = "SingleLine Port Completion Date", Description = "Date when the number port is scheduled to complete")]
        SingleLinePortCompletionDate = 204,

        [System.ComponentModel.DataAnnotations.Display(Name = "SingleLine Carrier Reference", Description = "Carrier's service reference for the SingleLine service")]
        SingleLineCarrierReference = 205,

        [System.ComponentModel.DataAnnotations.Display(Name = "SingleLine Area Code", Description = "Selected UK area code for new number allocation")]
        SingleLineAreaCode = 206,

        [System.ComponentModel.DataAnnotations.Display(Name = "SingleLine Current Provider", Description = "Name of current provider when porting number")]
        SingleLineCurrentProvider = 207,

        // General order metadata keys
        [System.ComponentModel.DataAnnotations.Display(Name = "Customer PO Number", Description = "Customer's purchase order number for this order")]
        CustomerPurchaseOrderNumber = 900,

        [System.ComponentModel.DataAnnotations.Display(Name = "Internal Notes", Description = "Internal notes about this order")]
        InternalNotes = 901
    }

    // Connectivity Order Sub-Types
    public enum ConnectivityOrderSubType
    {
        /// <summary>
        /// NewInstall and Migration share words with the JourneyOrderTypes.Connectivity strings,
        /// but nothing here converts between this enum and those strings.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Display(Name = "New Install")]
        NewInstall = 1,

        [System.ComponentModel.DataAnnotations.Display(Name = "Migration")]
        Migration = 2
    }

    // Ethernet Circuit Types
    public enum EthernetCircuitType
    {
        /// <summary>
        /// Values are not in declaration order, and 3 is unused: OnNet, declared last, is 4 and
        /// VNOTermination is 5. Enum.GetValues returns members sorted by value, so OnNet comes
        /// before VNOTermination, not in the order written.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Display(Name = "Ethernet Dedicated Internet Access (DIA)")]
        EthernetDIA = 1,

        [System.ComponentModel.DataAnnotations.Display(Name = "Ethernet Point-to-Point")]
        PointToPoint = 2,

        [System.ComponentModel.DataAnnotations.Display(Name = "VNO Termination")]
        VNOTermination = 5,

        [System.ComponentModel.DataAnnotations.Display(Name = "On-Net")]
        OnNet = 4
    }

    // Carrier API Types
    public enum CarrierApiType
    {
        // General types (1-99)
        [System.ComponentModel.DataAnnotations.Display(Name = "Numbering")]
        Numbering = 1,

        [System.ComponentModel.DataAnnotations.Display(Name = "Porting")]
        Porting = 2,

        [System.ComponentModel.DataAnnotations.Display(Name = "Emergency Services (999)")]
        EmergencyServices = 3,

        /// <summary>
        /// AddressLookup sits at 50 inside the general band. Across the bands, value / 100 is 0 for
        /// general, 1 for Ethernet, 2 for FTTx and 3 for SIM; for example, SimDataUsage = 302 gives
        /// 3.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Display(Name = "Address Lookup")]
        AddressLookup = 50,

        // Ethernet types (100-199)
        [System.ComponentModel.DataAnnotations.Display(Name = "Ethernet Availability")]
        EthernetAvailability = 100,

        [System.ComponentModel.DataAnnotations.Display(Name = "Ethernet Ordering")]
        EthernetOrdering = 101,

        [System.ComponentModel.DataAnnotations.Display(Name = "Ethernet Faults")]
        EthernetFaults = 102,

        // FTTx types (200-299)
        [System.ComponentModel.DataAnnotations.Display(Name = "FTTx Availability")]
        FttxAvailability = 200,

        [System.ComponentModel.DataAnnotations.Display(Name = "FTTx Ordering")]
        FttxOrdering = 201,

        [System.ComponentModel.DataAnnotations.Display(Name = "FTTx Diagnostics")]
        FttxDiagnostics = 202,

        // SIM types (300-399)
        [System.ComponentModel.DataAnnotations.Display(Name = "SIM Provisioning")]
        SimProvisioning = 300,

        [System.ComponentModel.DataAnnotations.Display(Name = "SIM Status Management")]
        SimStatusManagement = 301,

        [System.ComponentModel.DataAnnotations.Display(Name = "SIM Data Usage")]
        SimDataUsage = 302
    }

    // FTTx Technology Types
    public enum FttxTechnology
    {
        /// <summary>
        /// Ethernet here is 3 and has no tie by value to NetworkType.Ethernet, which is 6.
        /// </summary>
        FTTP = 1,
        FTTC = 2,
        Ethernet = 3,
        GFast = 4,
        ADSL = 5,
        VDSL = 6
    }

    // Carrier Codes (identifies which supplier to use)
    [System.Text.Json.Serialization.JsonConverter(typeof(System.Text.Json.Serialization.JsonStringEnumConverter))]
    public enum CarrierCode
    {
        /// <summary>
        /// The JsonStringEnumConverter makes System.Text.Json write these as their member names, so
        /// TALKTALK_PXC appears in JSON as the string TALKTALK_PXC. Renaming a member therefore
        /// changes the JSON text even though its number stays the same. default(CarrierCode) is
        /// Unknown.
        /// </summary>
        Unknown = 0,
        KCOM = 1,
        ZEN = 2,
        MS3 = 3,
        SIMWOOD = 4,
        MAGRATHEA = 5,
        OPENREACH = 6,
        CITYFIBRE = 7,
        AAISP = 8,
        GAMMA = 9,
        VONEUS = 10,
        TALKTALK_PXC = 11,
        INTERNETTY = 12,
        LANDAVIA = 13
    }

    // Last Mile Carriers (network owners)
    public enum LastMileCarrier
    {
        /// <summary>
        /// Some names match CarrierCode but the values do not: KCOM is 18 here and 1 there, and MS3
        /// is 5 here and 3 there, so the two enums cannot be converted by casting through int. This
        /// enum has no converter attribute, so with default System.Text.Json options it is written
        /// as a number.
        /// </summary>
        Openreach = 1,
        VirginMedia = 2,
        Neos = 3,
        CityFibre = 4,
        MS3 = 5,
        Colt = 6,
        Vodafone = 7,
        BtWholesale = 8,
        TalkTalk = 9,
        Sky = 10,
        Elevate = 11,
        EuNetworks = 12,
        Its = 13,
        Luminet = 14,
        O2 = 15,
        Three = 16,
        Vorboss = 17,
        KCOM = 18,
        Trooli = 19,
        FreedomFibre = 20
    }

    // Hardware Phone Integration Enums

    public enum HardwarePhoneEventType
    {
        /// <summary>
        /// default(HardwarePhoneEventType) is Unknown, which keeps an unset event apart from
        /// ProvisioningRequest at 1.
        /// </summary>
        Unknown = 0,

        // Device-originated events (1-9)
        ProvisioningRequest = 1,

        // AAISP-originated events (10+)
        SetupCompleted = 10,
        Registered = 11,
        RegisterFailed = 12,
        /// <summary>
        /// PeripheralInformation jumps to 20, leaving 13 to 19 unused after the registration
        /// events.
        /// </summary>
        PeripheralInformation = 20
    }

    // Notification log audit enums

    public enum CallStatusEventType
    {
        /// <summary>
        /// Names are upper case with underscores, so ToString and Enum.Parse work with forms such
        /// as CALL_START. CALL_START is 0, so it is also the default.
        /// </summary>
        CALL_START = 0,
        CALL_ANSWER = 1,
        CALL_END = 2,
        EXTENSION_REGISTERED = 3,
        QUEUE_ENTERED = 4,
        QUEUE_EXITED = 5
    }

    /// <summary>
    /// Both end-reason enums reserve 0 for Unknown but number their other members independently, so
    /// Failed = 1 here and Error = 1 in ConnectionServiceDisconnectReason share only the number.
    /// </summary>
    public enum CallKitEndReason
    {
        Unknown = 0,
        Failed = 1,
        RemoteEnded = 2,
        Unanswered = 3,
        AnsweredElsewhere = 4,
        DeclinedElsewhere = 5
    }

    /// <summary>
    /// Rejected, Missed and Busy (4 to 6) have no member of the same name in CallKitEndReason, so
    /// mapping between the two cannot rely on names alone.
    /// </summary>
    public enum ConnectionServiceDisconnectReason
    {
        Unknown = 0,
        Error = 1,
        Local = 2,
        Remote = 3,
        Rejected = 4,
        Missed = 5,
        Busy = 6
    }

    // Call quality and audio settings

    public enum CallQuality
    {
        /// <summary>
        /// A larger value means a better rating, from Poor (1) to Excellent (4). Unknown is 0 and
        /// so compares below Poor: a test such as quality &lt; Fair treats Unknown as poor unless
        /// it is excluded first.
        /// </summary>
        Unknown = 0,
        Poor = 1,
        Fair = 2,
        Good = 3,
        Excellent = 4
    }

    /// <summary>
    /// DtmfMethod and DtmfMode number their members differently. SipInfo is 1 here and 2 in
    /// DtmfMode, and 0 is Rfc2833 here but Auto there. Converting between them must go by name or
    /// an explicit mapping, not by casting the integer.
    /// </summary>
    public enum DtmfMethod
    {
        Rfc2833 = 0,
        SipInfo = 1,
        InBand = 2
    }

    public enum DtmfMode
    {
        Auto = 0,
        Rfc4733 = 1,
        SipInfo = 2
    }

    /// <summary>
    /// Disabled is 0, so the default is no echo cancellation; Automatic comes after the two
    /// explicit modes as 3.
    /// </summary>
    public enum EchoCancellationMode
    {
        Disabled = 0,
        Software = 1,
        Hardware = 2,
        Automatic = 3
    }

    /// <summary>
    /// Levels rise with the value from Disabled (0) to VeryHigh (4), so numeric comparisons order
    /// them by strength, and the default is Disabled.
    /// </summary>
    public enum NoiseSuppressionLevel
    {
        Disabled = 0,
        Low = 1,
        Medium = 2,
        High = 3,
        VeryHigh = 4
    }
}
