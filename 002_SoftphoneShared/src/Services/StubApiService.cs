/*
 * Implements IApiService without any network traffic: every method only logs and returns an
 * already completed task. Reads return new default-constructed objects, list calls a new empty
 * list, the audio download an empty MemoryStream, and writes or deletes true. Calls returning one
 * blank object log at Warning, so those stand out in the logs, while list-style and boolean
 * results log at Debug.
 */
using Microsoft.Extensions.Logging;
using Softphone.Shared.Services.Interfaces;

namespace Softphone.Shared.Services;

/// <summary>
/// Stub implementation of IApiService to satisfy DI requirements.
/// </summary>
public class StubApiService : IApiService
{
	private readonly ILogger<StubApiService>? _logger;

	/// <summary>
	/// The logger is optional; with none, every method does nothing but return its result.
	/// </summary>
	public StubApiService(ILogger<StubApiService>? logger = null)
	{
		_logger = logger;
	}

	/// <summary>
	/// The URL is logged but not stored; no later call reads it.
	/// </summary>
	public void SetBaseUrl(string baseUrl)
	{
		_logger?.LogDebug("SetBaseUrl called with {BaseUrl} (stub implementation)", baseUrl);
	}

	/// <summary>
	/// The token is neither logged nor kept.
	/// </summary>
	public void SetAuthToken(string token)
	{
		_logger?.LogDebug("SetAuthToken called (stub implementation)");
	}

	public void ClearAuthToken()
	{
		// Nothing to clear, since no token is ever stored.
		_logger?.LogDebug("ClearAuthToken called (stub implementation)");
	}

	// Authentication methods
	public Task<DataModels.ApiModels.SoftPhone.OAuthTokenResponse> AuthenticateAsync(DataModels.ApiModels.SoftPhone.OAuthTokenRequest request)
	{
		_logger?.LogWarning("AuthenticateAsync called on stub - returning empty response");
		// The response holds only what its parameterless constructor sets, so callers see no token
		// values from it.
		return Task.FromResult(new DataModels.ApiModels.SoftPhone.OAuthTokenResponse());
	}

	public Task<DataModels.ApiModels.SoftPhone.OAuthTokenResponse> RefreshTokenAsync(DataModels.ApiModels.Auth.RefreshTokenRequest request)
	{
		_logger?.LogWarning("RefreshTokenAsync called on stub - returning empty response");
		return Task.FromResult(new DataModels.ApiModels.SoftPhone.OAuthTokenResponse());
	}

	public Task<DataModels.ApiModels.SoftPhone.UserProfileDto> GetUserProfileAsync()
	{
		_logger?.LogWarning("GetUserProfileAsync called on stub - returning empty response");
		return Task.FromResult(new DataModels.ApiModels.SoftPhone.UserProfileDto());
	}

	public Task<bool> LogoutAsync()
	{
		_logger?.LogDebug("LogoutAsync called (stub implementation)");
		// Reports a successful logout even though no session exists.
		return Task.FromResult(true);
	}

	// SIP Account methods
	public Task<List<DataModels.ApiModels.SoftPhone.SipAccountDto>> GetSipAccountsAsync()
	{
		_logger?.LogDebug("GetSipAccountsAsync called - returning empty list");
		// A new list on each call, so a caller may add to it without affecting later calls.
		return Task.FromResult(new List<DataModels.ApiModels.SoftPhone.SipAccountDto>());
	}

	public Task<DataModels.ApiModels.SoftPhone.SipAccountDto> GetSipAccountAsync(Guid accountId)
	{
		_logger?.LogWarning("GetSipAccountAsync called on stub - returning empty response");
		// Any account id yields the same blank DTO; the id is not checked.
		return Task.FromResult(new DataModels.ApiModels.SoftPhone.SipAccountDto());
	}

	public Task<DataModels.ApiModels.SoftPhone.SipAccountDto> CreateSipAccountAsync(DataModels.ApiModels.SoftPhone.CreateSipAccountRequest request)
	{
		_logger?.LogWarning("CreateSipAccountAsync called on stub - returning empty response");
		return Task.FromResult(new DataModels.ApiModels.SoftPhone.SipAccountDto());
	}

	public Task<DataModels.ApiModels.SoftPhone.SipAccountDto> UpdateSipAccountAsync(Guid accountId, DataModels.ApiModels.SoftPhone.UpdateSipAccountRequest request)
	{
		_logger?.LogWarning("UpdateSipAccountAsync called on stub - returning empty response");
		return Task.FromResult(new DataModels.ApiModels.SoftPhone.SipAccountDto());
	}

	public Task<bool> DeleteSipAccountAsync(Guid accountId)
	{
		_logger?.LogDebug("DeleteSipAccountAsync called (stub implementation)");
		// Returns true although nothing is stored to delete.
		return Task.FromResult(true);
	}

	public Task<DataModels.ApiModels.SoftPhone.SipRegistrationResponse> RegisterSipAccountAsync(DataModels.ApiModels.SoftPhone.SipRegistrationRequest request)
	{
		_logger?.LogWarning("RegisterSipAccountAsync called on stub - returning empty response");
		// The registration response is a blank object, with no server-side registration behind it.
		return Task.FromResult(new DataModels.ApiModels.SoftPhone.SipRegistrationResponse());
	}

	public Task<bool> UnregisterSipAccountAsync(Guid accountId)
	{
		_logger?.LogDebug("UnregisterSipAccountAsync called (stub implementation)");
		return Task.FromResult(true);
	}

	public Task<DataModels.ApiModels.SoftPhone.SipRegistrationStatusDto> GetRegistrationStatusAsync(Guid accountId)
	{
		_logger?.LogWarning("GetRegistrationStatusAsync called on stub - returning empty response");
		return Task.FromResult(new DataModels.ApiModels.SoftPhone.SipRegistrationStatusDto());
	}

	// Call methods
	public Task<DataModels.ApiModels.SoftPhone.InitiateCallResponse> InitiateCallAsync(DataModels.ApiModels.SoftPhone.InitiateCallRequest request)
	{
		_logger?.LogWarning("InitiateCallAsync called on stub - returning empty response");
		// No call is set up; the caller gets a blank response.
		return Task.FromResult(new DataModels.ApiModels.SoftPhone.InitiateCallResponse());
	}

	public Task<bool> EndCallAsync(Guid callId)
	{
		_logger?.LogDebug("EndCallAsync called (stub implementation)");
		// Ending or updating a call always reports success, whatever the id.
		return Task.FromResult(true);
	}

	public Task<bool> UpdateCallStateAsync(Guid callId, DataModels.ApiModels.SoftPhone.CallActionRequest request)
	{
		_logger?.LogDebug("UpdateCallStateAsync called (stub implementation)");
		return Task.FromResult(true);
	}

	public Task<DataModels.ApiModels.SoftPhone.CallHistoryResponse> GetCallHistoryAsync(DataModels.ApiModels.SoftPhone.CallHistoryRequest request)
	{
		_logger?.LogDebug("GetCallHistoryAsync called - returning empty response");
		// A blank history response, logged at Debug like the voicemail list.
		return Task.FromResult(new DataModels.ApiModels.SoftPhone.CallHistoryResponse());
	}

	public Task<DataModels.ApiModels.SoftPhone.CallDetailsDto> GetCallDetailsAsync(Guid callId)
	{
		_logger?.LogWarning("GetCallDetailsAsync called on stub - returning empty response");
		return Task.FromResult(new DataModels.ApiModels.SoftPhone.CallDetailsDto());
	}

	// Voicemail methods
	public Task<DataModels.ApiModels.SoftPhone.VoicemailListResponse> GetVoicemailsAsync(DataModels.ApiModels.SoftPhone.VoicemailListRequest request)
	{
		_logger?.LogDebug("GetVoicemailsAsync called - returning empty response");
		return Task.FromResult(new DataModels.ApiModels.SoftPhone.VoicemailListResponse());
	}

	public Task<DataModels.ApiModels.SoftPhone.VoicemailDto> GetVoicemailAsync(Guid voicemailId)
	{
		_logger?.LogWarning("GetVoicemailAsync called on stub - returning empty response");
		return Task.FromResult(new DataModels.ApiModels.SoftPhone.VoicemailDto());
	}

	public Task<bool> UpdateVoicemailStatusAsync(Guid voicemailId, DataModels.ApiModels.SoftPhone.VoicemailStatusUpdateRequest request)
	{
		_logger?.LogDebug("UpdateVoicemailStatusAsync called (stub implementation)");
		return Task.FromResult(true);
	}

	public Task<bool> DeleteVoicemailAsync(Guid voicemailId)
	{
		_logger?.LogDebug("DeleteVoicemailAsync called (stub implementation)");
		return Task.FromResult(true);
	}

	public Task<Stream> DownloadVoicemailAudioAsync(Guid voicemailId)
	{
		_logger?.LogWarning("DownloadVoicemailAudioAsync called on stub - returning empty stream");
		// A fresh empty stream each call; reading it yields zero bytes.
		return Task.FromResult<Stream>(new MemoryStream());
	}

	public Task<DataModels.ApiModels.SoftPhone.VoicemailTranscriptionDto> GetVoicemailTranscriptionAsync(Guid voicemailId)
	{
		_logger?.LogWarning("GetVoicemailTranscriptionAsync called on stub - returning empty response");
		// The transcription is a blank DTO whatever voicemail id is passed.
		return Task.FromResult(new DataModels.ApiModels.SoftPhone.VoicemailTranscriptionDto());
	}

	// Push token methods
	public Task<bool> RegisterPushTokenAsync(DataModels.ApiModels.SoftPhone.PushTokenRegistrationRequest request)
	{
		_logger?.LogDebug("RegisterPushTokenAsync called (stub implementation)");
		// Push token changes report success and keep nothing.
		return Task.FromResult(true);
	}

	public Task<bool> UnregisterPushTokenAsync(string token)
	{
		_logger?.LogDebug("UnregisterPushTokenAsync called (stub implementation)");
		return Task.FromResult(true);
	}

	public Task<DataModels.ApiModels.SoftPhone.PushNotificationSettingsDto> GetPushSettingsAsync()
	{
		_logger?.LogWarning("GetPushSettingsAsync called on stub - returning empty response");
		// Settings come back as a blank DTO, and updates below are not kept, so a later read never
		// shows them.
		return Task.FromResult(new DataModels.ApiModels.SoftPhone.PushNotificationSettingsDto());
	}

	public Task<bool> UpdatePushSettingsAsync(DataModels.ApiModels.SoftPhone.PushNotificationSettingsDto settings)
	{
		_logger?.LogDebug("UpdatePushSettingsAsync called (stub implementation)");
		return Task.FromResult(true);
	}
}
