using DataModels.DbContext;
using DataModels.DbContext.ModelExtensions;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using OpenIddict.EntityFrameworkCore.Models;

#nullable disable

namespace DataModels.Migrations
{
    partial class InitialCreate
    {
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropForeignKey(
                name: "FK_AudioLibraryItems_AspNetUsers_CreatedByUserId",
                table: "AudioLibraryItems");

            migrationBuilder.DropForeignKey(
                name: "FK_CallingPoints_AspNetUsers_AssociatedUserId",
                table: "CallingPoints");

            migrationBuilder.DropForeignKey(
                name: "FK_CallingPoints_AspNetUsers_UserId",
                table: "CallingPoints");

            migrationBuilder.DropForeignKey(
                name: "FK_Organisations_AspNetUsers_AccountManagerUserId",
                table: "Organisations");

            migrationBuilder.DropForeignKey(
                name: "FK_PstnNumber_Carriers_CarrierId",
                table: "PstnNumber");

            migrationBuilder.DropForeignKey(
                name: "FK_RateCards_Carriers_CarrierId",
                table: "RateCards");

            migrationBuilder.DropForeignKey(
                name: "FK_BillingGroups_Organisations_OrganisationId",
                table: "BillingGroups");

            migrationBuilder.DropForeignKey(
                name: "FK_CallingPoints_Organisations_OrganisationId",
                table: "CallingPoints");

            migrationBuilder.DropForeignKey(
                name: "FK_CallingPoints_Organisations_OwnerId",
                table: "CallingPoints");

            migrationBuilder.DropForeignKey(
                name: "FK_Domains_Organisations_OwnerOrganisationId",
                table: "Domains");

            migrationBuilder.DropForeignKey(
                name: "FK_PhoneSystems_Organisations_OwnerId",
                table: "PhoneSystems");

            migrationBuilder.DropForeignKey(
                name: "FK_PstnNumber_Organisations_PortingOwnerId",
                table: "PstnNumber");

            migrationBuilder.DropForeignKey(
                name: "FK_PstnNumberAllocations_Organisations_AllocatedById",
                table: "PstnNumberAllocations");

            migrationBuilder.DropForeignKey(
                name: "FK_PstnNumberAllocations_Organisations_AllocatedToId",
                table: "PstnNumberAllocations");

            migrationBuilder.DropForeignKey(
                name: "FK_RateCards_Organisations_OrganisationId",
                table: "RateCards");

            migrationBuilder.DropForeignKey(
                name: "FK_ServiceProductTypes_Organisations_OrganisationId",
                table: "ServiceProductTypes");

            migrationBuilder.DropForeignKey(
                name: "FK_AudioLibraryItems_AiVoiceArtists_AiVoiceArtistId",
                table: "AudioLibraryItems");

            migrationBuilder.DropForeignKey(
                name: "FK_AudioPlayoutItems_AiVoiceArtists_AiVoiceArtistId",
                table: "AudioPlayoutItems");

            migrationBuilder.DropForeignKey(
                name: "FK_CallingPoints_AiVoiceArtists_AiVoiceArtistId",
                table: "CallingPoints");

            migrationBuilder.DropForeignKey(
                name: "FK_PhoneSystems_AiVoiceArtists_DefaultAiVoiceArtistId",
                table: "PhoneSystems");

            migrationBuilder.DropForeignKey(
                name: "FK_AudioLibraryItems_PhoneSystems_PhoneSystemId",
                table: "AudioLibraryItems");

            migrationBuilder.DropForeignKey(
                name: "FK_AudioPlayoutItems_PhoneSystems_PhoneSystemId",
                table: "AudioPlayoutItems");

            migrationBuilder.DropForeignKey(
                name: "FK_CallingPoints_PhoneSystems_PhoneSystemId",
                table: "CallingPoints");

            migrationBuilder.DropForeignKey(
                name: "FK_HardwarePhones_PhoneSystems_PhoneSystemId",
                table: "HardwarePhones");

            migrationBuilder.DropForeignKey(
                name: "FK_PstnNumberAllocations_PhoneSystems_PhoneSystemId",
                table: "PstnNumberAllocations");

            migrationBuilder.DropForeignKey(
                name: "FK_SystemModules_PhoneSystems_PhoneSystemId",
                table: "SystemModules");

            migrationBuilder.DropForeignKey(
                name: "FK_SystemRoutingBlocks_PhoneSystems_PhoneSystemId",
                table: "SystemRoutingBlocks");

            migrationBuilder.DropForeignKey(
                name: "FK_BillingGroups_RateCards_CustomerRateCardId",
                table: "BillingGroups");

            migrationBuilder.DropForeignKey(
                name: "FK_CallingPoints_AudioPlayoutItems_AudioPromptGreetingId",
                table: "CallingPoints");

            migrationBuilder.DropForeignKey(
                name: "FK_CallingPoints_AudioPlayoutItems_AudioPromptGreetingId1",
                table: "CallingPoints");

            migrationBuilder.DropForeignKey(
                name: "FK_SystemModules_AudioPlayoutItems_AnnouncementModule_AnnouncementPlayoutId",
                table: "SystemModules");

            migrationBuilder.DropForeignKey(
                name: "FK_SystemModules_AudioPlayoutItems_AnnouncementOnInputErrorId",
                table: "SystemModules");

            migrationBuilder.DropForeignKey(
                name: "FK_SystemModules_AudioPlayoutItems_AnnouncementOnStartId",
                table: "SystemModules");

            migrationBuilder.DropForeignKey(
                name: "FK_SystemModules_AudioPlayoutItems_AnnouncementPlayoutId",
                table: "SystemModules");

            migrationBuilder.DropForeignKey(
                name: "FK_SystemModules_AudioPlayoutItems_AudioPlayoutItemId",
                table: "SystemModules");

            migrationBuilder.DropForeignKey(
                name: "FK_SystemModules_AudioPlayoutItems_MemberScreeningPlayoutId",
                table: "SystemModules");

            migrationBuilder.DropForeignKey(
                name: "FK_CallingPoints_BillingGroups_BillingGroupId",
                table: "CallingPoints");

            migrationBuilder.DropForeignKey(
                name: "FK_CallingPoints_BillingGroups_UpstreamBillingGroupId",
                table: "CallingPoints");

            migrationBuilder.DropForeignKey(
                name: "FK_PstnNumber_BillingGroups_BillingGroupId",
                table: "PstnNumber");

            migrationBuilder.DropForeignKey(
                name: "FK_PstnNumberAllocations_BillingGroups_BillingGroupId",
                table: "PstnNumberAllocations");

            migrationBuilder.DropForeignKey(
                name: "FK_PstnNumberAllocations_BillingGroups_UpstreamBillingGroupId",
                table: "PstnNumberAllocations");

            migrationBuilder.DropForeignKey(
                name: "FK_CallingPoints_HardwarePhones_HardwarePhoneId",
                table: "CallingPoints");

            migrationBuilder.DropForeignKey(
                name: "FK_CallingPoints_PstnNumberAllocations_DDIId",
                table: "CallingPoints");

            migrationBuilder.DropForeignKey(
                name: "FK_CallingPoints_PstnNumberAllocations_OutboundPresentationNumberId",
                table: "CallingPoints");

            migrationBuilder.DropForeignKey(
                name: "FK_SystemRoutingBlocks_PstnNumberAllocations_PstnNumberAllocationId",
                table: "SystemRoutingBlocks");

            migrationBuilder.DropTable(
                name: "AccessProfileApplicationRole");

            migrationBuilder.DropTable(
                name: "AspNetRoleClaims");

            migrationBuilder.DropTable(
                name: "AspNetUserClaims");

            migrationBuilder.DropTable(
                name: "AspNetUserLogins");

            migrationBuilder.DropTable(
                name: "AspNetUserRoles");

            migrationBuilder.DropTable(
                name: "AspNetUserTokens");

            migrationBuilder.DropTable(
                name: "CallRateCardEnties");

            migrationBuilder.DropTable(
                name: "CallRateMarkupOverrides");

            migrationBuilder.DropTable(
                name: "CallUsageRecord");

            migrationBuilder.DropTable(
                name: "CarrierApiIntegrations");

            migrationBuilder.DropTable(
                name: "CarrierSubnets");

            migrationBuilder.DropTable(
                name: "DirectoryAccessPermissions");

            migrationBuilder.DropTable(
                name: "DirectoryMemberships");

            migrationBuilder.DropTable(
                name: "DnsRecordTemplates");

            migrationBuilder.DropTable(
                name: "ExtensionCrmActivityLogs");

            migrationBuilder.DropTable(
                name: "ExtensionRefreshTokens");

            migrationBuilder.DropTable(
                name: "ExtensionUsagePeriods");

            migrationBuilder.DropTable(
                name: "HardwareOrderLines");

            migrationBuilder.DropTable(
                name: "HardwareOrderNotes");

            migrationBuilder.DropTable(
                name: "HostingServiceProductTypes");

            migrationBuilder.DropTable(
                name: "IvrOptions");

            migrationBuilder.DropTable(
                name: "MobileDeviceLines");

            migrationBuilder.DropTable(
                name: "OrganisationPriceBooks");

            migrationBuilder.DropTable(
                name: "OrganisationResourceLimits");

            migrationBuilder.DropTable(
                name: "PasskeyCredentials");

            migrationBuilder.DropTable(
                name: "PriceBookEntries");

            migrationBuilder.DropTable(
                name: "QueueCalls");

            migrationBuilder.DropTable(
                name: "RefreshTokens");

            migrationBuilder.DropTable(
                name: "RingGroupMembers");

            migrationBuilder.DropTable(
                name: "RoutingApiLog");

            migrationBuilder.DropTable(
                name: "RoutingConnections");

            migrationBuilder.DropTable(
                name: "ServiceProductCarrierMappings");

            migrationBuilder.DropTable(
                name: "SipTrunks");

            migrationBuilder.DropTable(
                name: "SpendLimits");

            migrationBuilder.DropTable(
                name: "StaticContacts");

            migrationBuilder.DropTable(
                name: "TimeOfDayEntry");

            migrationBuilder.DropTable(
                name: "UserOrganisationMembership");

            migrationBuilder.DropTable(
                name: "VoicemailUserAccess");

            migrationBuilder.DropTable(
                name: "VoiceServiceProductTypes");

            migrationBuilder.DropTable(
                name: "AccessProfiles");

            migrationBuilder.DropTable(
                name: "AspNetRoles");

            migrationBuilder.DropTable(
                name: "CallDetailRecord");

            migrationBuilder.DropTable(
                name: "CallPackageAssignments");

            migrationBuilder.DropTable(
                name: "ApiCredentials");

            migrationBuilder.DropTable(
                name: "DnsZoneTemplates");

            migrationBuilder.DropTable(
                name: "ExtensionCrmConfigurations");

            migrationBuilder.DropTable(
                name: "HardwareOrders");

            migrationBuilder.DropTable(
                name: "MobileAppLines");

            migrationBuilder.DropTable(
                name: "MobileDevices");

            migrationBuilder.DropTable(
                name: "QueueAgentMemberships");

            migrationBuilder.DropTable(
                name: "Servers");

            migrationBuilder.DropTable(
                name: "ConnectivityCarrierFttxProducts");

            migrationBuilder.DropTable(
                name: "ConnectivityServiceProductTypes");

            migrationBuilder.DropTable(
                name: "Directories");

            migrationBuilder.DropTable(
                name: "CallPackages");

            migrationBuilder.DropTable(
                name: "AspNetUsers");

            migrationBuilder.DropTable(
                name: "Carriers");

            migrationBuilder.DropTable(
                name: "Organisations");

            migrationBuilder.DropTable(
                name: "AiVoiceArtists");

            migrationBuilder.DropTable(
                name: "PhoneSystems");

            migrationBuilder.DropTable(
                name: "Domains");

            migrationBuilder.DropTable(
                name: "RateCards");

            migrationBuilder.DropTable(
                name: "AudioPlayoutItems");

            migrationBuilder.DropTable(
                name: "BillingGroups");

            migrationBuilder.DropTable(
                name: "HardwarePhones");

            migrationBuilder.DropTable(
                name: "HardwarePhoneModels");

            migrationBuilder.DropTable(
                name: "HardwarePhoneManufacturers");

            migrationBuilder.DropTable(
                name: "PstnNumberAllocations");

            migrationBuilder.DropTable(
                name: "PstnNumber");

            migrationBuilder.DropTable(
                name: "ServiceProductTypes");

            migrationBuilder.DropTable(
                name: "SystemRoutingBlocks");

            migrationBuilder.DropTable(
                name: "CallingPoints");

            migrationBuilder.DropTable(
                name: "SystemModules");

            migrationBuilder.DropTable(
                name: "AudioLibraryItems");
        }
    }
}
