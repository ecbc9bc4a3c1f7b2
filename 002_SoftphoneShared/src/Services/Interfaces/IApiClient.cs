using Softphone.Shared.Models.Api;
using DeviceInfo = Softphone.Shared.Models.Api.DeviceInfo;

namespace Softphone.Shared.Services.Interfaces
{
    /// <summary>
    /// Interface for the PortalApp API client.
    /// Provides methods for calling the PortalApp REST API from the softphone/mobile app.
    /// </summary>
    public interface IApiClient
    {
        /// <summary>
        /// Gets or sets the base URL for the PortalApp API.
        /// </summary>
        string BaseUrl { get; set; }

        /// <summary>
        /// Gets the authenticated user's extensions.
        /// </summary>
        Task<ExtensionsResponse> GetMyExtensionsAsync(
            Guid extensionId,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Gets call history for the specified extension.
        /// </summary>
        Task<CallHistoryResponse> GetCallHistoryAsync(
            Guid extensionId,
            DateTime? startDate = null,
            DateTime? endDate = null,
            string? direction = null,
            int page = 1,
            int pageSize = 50,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Gets detailed information about a specific call.
        /// </summary>
        Task<CallDetailResponse> GetCallDetailsAsync(
            Guid extensionId,
            Guid callId,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Gets the recording URL for a call (with time-limited SAS token).
        /// </summary>
        Task<string?> GetCallRecordingUrlAsync(
            Guid extensionId,
            Guid callId,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Gets all contacts for the specified extension.
        /// </summary>
        Task<ContactListResponse> GetContactsAsync(
            Guid extensionId,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Searches contacts for the specified extension.
        /// </summary>
        Task<ContactListResponse> SearchContactsAsync(
            Guid extensionId,
            string query,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Gets all directories available to the specified extension.
        /// </summary>
        Task<DataModels.ApiModels.Directories.DirectoriesResponse> GetDirectoriesAsync(
            Guid extensionId,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Gets paginated entries from a directory.
        /// </summary>
        Task<DataModels.ApiModels.Directories.DirectoryEntriesResult> GetDirectoryEntriesAsync(
            Guid extensionId,
            Guid directoryId,
            DataModels.ApiModels.Directories.DirectoryEntryQuery query,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Creates a new static contact in a directory.
        /// </summary>
        Task<DataModels.ApiModels.Directories.DirectoryEntryDto?> CreateDirectoryContactAsync(
            Guid extensionId,
            Guid directoryId,
            DataModels.ApiModels.Directories.CreateStaticContactRequest request,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Updates an existing static contact.
        /// </summary>
        Task<DataModels.ApiModels.Directories.DirectoryEntryDto?> UpdateDirectoryContactAsync(
            Guid extensionId,
            Guid directoryId,
            Guid contactId,
            DataModels.ApiModels.Directories.UpdateStaticContactRequest request,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Deletes a static contact from a directory.
        /// </summary>
        Task<bool> DeleteDirectoryContactAsync(
            Guid extensionId,
            Guid directoryId,
            Guid contactId,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Gets the CRM integration status for the specified extension.
        /// </summary>
        Task<Models.Crm.CrmStatus> GetCrmStatusAsync(
            Guid extensionId,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Gets the CRM OAuth URL for initiating OAuth flow.
        /// </summary>
        Task<Models.Crm.OAuthUrlResponse> GetCrmOAuthUrlAsync(
            Guid extensionId,
            string provider,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Disconnects the specified extension from its CRM provider.
        /// </summary>
        Task DisconnectFromCrmAsync(
            Guid extensionId,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Tests the CRM connection for the specified extension.
        /// </summary>
        Task<bool> TestCrmConnectionAsync(
            Guid extensionId,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Searches CRM contacts by phone number.
        /// </summary>
        Task<List<Models.Crm.CrmContact>> SearchCrmContactsByPhoneAsync(
            Guid extensionId,
            string phoneNumber,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Searches CRM contacts by name or other search term.
        /// </summary>
        Task<List<Models.Crm.CrmContact>> SearchCrmContactsAsync(
            Guid extensionId,
            string searchTerm,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Creates a CRM activity from a softphone call.
        /// </summary>
        Task<string?> LogCrmCallActivityAsync(
            Guid extensionId,
            Models.Crm.CallActivityRequest request,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Registers a mobile device for an extension.
        /// Called on login to associate the device with the user's extensions.
        /// </summary>
        Task<RegisterDeviceResponse> RegisterDeviceAsync(
            Guid extensionId,
            RegisterDeviceRequest request,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Updates the push token for a registered device.
        /// Called when Firebase/Apple provides a new push token.
        /// </summary>
        Task<UpdateDeviceTokenResponse> UpdateDeviceTokenAsync(
            Guid extensionId,
            Guid deviceId,
            UpdateDeviceTokenRequest request,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Unregisters a device from an extension.
        /// Called on logout to clean up device registration.
        /// </summary>
        Task UnregisterDeviceAsync(
            Guid extensionId,
            Guid deviceId,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Gets all devices registered for an extension.
        /// </summary>
        Task<GetDevicesResponse> GetDevicesAsync(
            Guid extensionId,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Gets a specific device by ID.
        /// </summary>
        Task<DeviceInfo?> GetDeviceAsync(
            Guid extensionId,
            Guid deviceId,
            CancellationToken cancellationToken = default);

        #region Voicemail API Methods

        /// <summary>
        /// Gets all voicemail boxes accessible to an extension.
        /// </summary>
        Task<List<VoicemailBoxDto>> GetVoicemailBoxesAsync(Guid extensionId, CancellationToken cancellationToken = default);

        /// <summary>
        /// Gets voicemail items for a specific box.
        /// </summary>
        Task<List<VoicemailItemDto>> GetVoicemailItemsAsync(Guid extensionId, Guid voicemailId, int? limit = 50, CancellationToken cancellationToken = default);

        /// <summary>
        /// Gets a single voicemail item by ID.
        /// </summary>
        Task<VoicemailItemDto?> GetVoicemailItemAsync(Guid extensionId, Guid voicemailItemId, CancellationToken cancellationToken = default);

        /// <summary>
        /// Marks a voicemail as listened/read.
        /// </summary>
        Task MarkVoicemailAsListenedAsync(Guid extensionId, Guid voicemailItemId, CancellationToken cancellationToken = default);

        /// <summary>
        /// Marks a voicemail as unread.
        /// </summary>
        Task MarkVoicemailAsUnreadAsync(Guid extensionId, Guid voicemailItemId, CancellationToken cancellationToken = default);

        /// <summary>
        /// Deletes a voicemail.
        /// </summary>
        Task DeleteVoicemailAsync(Guid extensionId, Guid voicemailItemId, CancellationToken cancellationToken = default);

        /// <summary>
        /// Gets user access records for a voicemail box.
        /// </summary>
        Task<List<VoicemailUserAccessDto>> GetVoicemailUsersAsync(Guid extensionId, Guid voicemailId, CancellationToken cancellationToken = default);

        /// <summary>
        /// Adds user access to a voicemail box.
        /// </summary>
        Task AddVoicemailUserAccessAsync(Guid extensionId, Guid voicemailId, AddUserAccessRequest request, CancellationToken cancellationToken = default);

        /// <summary>
        /// Removes user access from a voicemail box.
        /// </summary>
        Task RemoveVoicemailUserAccessAsync(Guid extensionId, Guid voicemailId, string targetUserId, CancellationToken cancellationToken = default);

        /// <summary>
        /// Gets the audio URL for a voicemail (for browser/HTTP player).
        /// </summary>
        string GetVoicemailAudioUrl(Guid voicemailItemId);

        #endregion

        #region Voicemail IVR Settings API Methods

        /// <summary>
        /// Gets voicemail IVR settings for a voicemail box.
        /// </summary>
        Task<VoicemailSettingsDto?> GetVoicemailSettingsAsync(Guid extensionId, Guid voicemailId, CancellationToken cancellationToken = default);

        /// <summary>
        /// Gets audio library items available for the extension.
        /// </summary>
        Task<List<AudioLibraryItemDto>> GetAudioLibraryAsync(Guid extensionId, CancellationToken cancellationToken = default);

        /// <summary>
        /// Gets available voice artists for TTS.
        /// </summary>
        Task<List<VoiceArtistDto>> GetVoiceArtistsAsync(Guid extensionId, CancellationToken cancellationToken = default);

        /// <summary>
        /// Previews TTS audio from a script.
        /// </summary>
        Task<byte[]?> PreviewAudioAsync(Guid extensionId, string script, Guid artistId, CancellationToken cancellationToken = default);

        /// <summary>
        /// Saves TTS audio to the portal library.
        /// </summary>
        Task<AudioLibraryItemDto?> SaveAudioAsync(Guid extensionId, string name, string script, Guid artistId, CancellationToken cancellationToken = default);

        /// <summary>
        /// Uploads an audio file to the portal library.
        /// </summary>
        Task<AudioLibraryItemDto?> UploadAudioAsync(Guid extensionId, string name, Stream stream, string fileName, CancellationToken cancellationToken = default);

        /// <summary>
        /// Deletes an audio library item.
        /// </summary>
        Task DeleteAudioAsync(Guid extensionId, Guid audioId, CancellationToken cancellationToken = default);

        /// <summary>
        /// Updates the voicemail greeting.
        /// </summary>
        Task UpdateVoicemailGreetingAsync(Guid extensionId, Guid? greetingAudioId, CancellationToken cancellationToken = default);

        /// <summary>
        /// Updates voicemail IVR settings.
        /// </summary>
        Task<VoicemailSettingsDto?> UpdateVoicemailSettingsAsync(Guid extensionId, UpdateVoicemailSettingsRequest request, CancellationToken cancellationToken = default);

        #endregion

        #region Organisation-wide Zero-Touch Provisioning

        /// <summary>
        /// Gets public display info for a provisioning token without redeeming it.
        /// </summary>
        Task<DataModels.ApiModels.SoftPhone.ProvisioningTokenInfoResponse?> GetProvisioningTokenInfoAsync(
            string token,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Redeems a provisioning token for this device.
        /// </summary>
        Task<DataModels.ApiModels.SoftPhone.RedeemProvisioningTokenResponse?> RedeemProvisioningTokenAsync(
            string token,
            DataModels.ApiModels.SoftPhone.RedeemProvisioningTokenRequest request,
            CancellationToken cancellationToken = default);

        #endregion
    }
}
