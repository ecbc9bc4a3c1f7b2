/*
 * Declares the client contract for the backend API, grouped into sign-in, SIP account management,
 * SIP registration, calls, voicemail and push notifications. Three synchronous setters hold the
 * base URL and auth token as client state. Every other member is asynchronous and returns a
 * response type, a nullable DTO, a bool flag or a stream.
 */
using DataModels.ApiModels.Auth;
using DataModels.ApiModels.SoftPhone;

namespace Softphone.Shared.Services.Interfaces;

public interface IApiService
{
    /// <summary>
    /// The setters return nothing, so the caller gets no signal about whether the URL or token
    /// works. ClearAuthToken is the counterpart of SetAuthToken.
    /// </summary>
    void SetBaseUrl(string baseUrl);
    void SetAuthToken(string token);
    void ClearAuthToken();

    /// <summary>
    /// Sign-in and refresh both return an OAuthTokenResponse, so the caller can store the result
    /// the same way in either case.
    /// </summary>
    Task<OAuthTokenResponse> AuthenticateAsync(OAuthTokenRequest request);
    Task<OAuthTokenResponse> RefreshTokenAsync(RefreshTokenRequest request);
    Task<UserProfileDto?> GetUserProfileAsync();
    Task<bool> LogoutAsync();

    Task<List<SipAccountDto>> GetSipAccountsAsync();
    Task<SipAccountDto?> GetSipAccountAsync(Guid accountId);
    Task<SipAccountDto> CreateSipAccountAsync(CreateSipAccountRequest request);
    Task<SipAccountDto> UpdateSipAccountAsync(Guid accountId, UpdateSipAccountRequest request);
    Task<bool> DeleteSipAccountAsync(Guid accountId);

    /// <summary>
    /// Registering takes a request object, while unregistering and the status lookup take only the
    /// account Guid. The status lookup may return null.
    /// </summary>
    Task<SipRegistrationResponse> RegisterSipAccountAsync(SipRegistrationRequest request);
    Task<bool> UnregisterSipAccountAsync(Guid accountId);
    Task<SipRegistrationStatusDto?> GetRegistrationStatusAsync(Guid accountId);

    Task<InitiateCallResponse> InitiateCallAsync(InitiateCallRequest request);
    Task<bool> EndCallAsync(Guid callId);
    Task<bool> UpdateCallStateAsync(Guid callId, CallActionRequest request);
    Task<CallHistoryResponse> GetCallHistoryAsync(CallHistoryRequest request);
    Task<CallDetailsDto?> GetCallDetailsAsync(Guid callId);

    Task<VoicemailListResponse> GetVoicemailsAsync(VoicemailListRequest request);
    Task<VoicemailDto?> GetVoicemailAsync(Guid voicemailId);
    Task<bool> UpdateVoicemailStatusAsync(Guid voicemailId, VoicemailStatusUpdateRequest request);
    Task<bool> DeleteVoicemailAsync(Guid voicemailId);
    /// <summary>
    /// Audio comes back as a nullable Stream rather than a byte array, so the caller must handle
    /// null before reading it.
    /// </summary>
    Task<Stream?> DownloadVoicemailAudioAsync(Guid voicemailId);
    Task<VoicemailTranscriptionDto?> GetVoicemailTranscriptionAsync(Guid voicemailId);

    Task<bool> RegisterPushTokenAsync(PushTokenRegistrationRequest request);
    /// <summary>
    /// This takes the raw token string, unlike the other delete and unregister methods here, which
    /// take a Guid.
    /// </summary>
    Task<bool> UnregisterPushTokenAsync(string token);
    Task<PushNotificationSettingsDto?> GetPushSettingsAsync();
    Task<bool> UpdatePushSettingsAsync(PushNotificationSettingsDto settings);
}
