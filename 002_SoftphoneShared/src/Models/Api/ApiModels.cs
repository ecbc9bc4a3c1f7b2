using System.Text.Json.Serialization;

namespace Softphone.Shared.Models.Api;

// Request and response bodies of the portal REST API as ApiClient sends and reads them.

public class ExtensionsResponse
{
}

public class PaginationDto
{
    public int Page { get; set; }
    public int PageSize { get; set; }
    public int TotalCount { get; set; }
    public bool HasNext { get; set; }
}

/// <summary>A page of the extension's call history (GET /api/v1/voice/callhistory/history).</summary>
public class CallHistoryResponse
{
    public List<CallHistoryItemDto> Calls { get; set; } = new();
    public PaginationDto Pagination { get; set; } = new();
}

public class CallHistoryItemDto
{
    public Guid CallId { get; set; }
    public string Direction { get; set; } = string.Empty;
    public string FromNumber { get; set; } = string.Empty;
    public string ToNumber { get; set; } = string.Empty;
    public string? FromDisplayName { get; set; }
    public string? ToDisplayName { get; set; }
    public DateTime StartTime { get; set; }
    public DateTime? EndTime { get; set; }
    public int DurationSeconds { get; set; }
    public string Disposition { get; set; } = string.Empty;
}

public class CallDetailResponse
{
}

/// <summary>The extension's contacts (GET /api/v1/contacts).</summary>
public class ContactListResponse
{
    public List<ContactDto> Contacts { get; set; } = new();
}

public class ContactDto
{
    public Guid Id { get; set; }
    public string DisplayName { get; set; } = string.Empty;
    public string Number { get; set; } = string.Empty;
    /// <summary>"Extension" for an internal extension; <see cref="Reference"/> is then its number.</summary>
    public string Type { get; set; } = string.Empty;
    public string Reference { get; set; } = string.Empty;
    public string? Email { get; set; }
    public Guid PhoneSystemId { get; set; }
}

public class RegisterDeviceRequest
{
}

public class RegisterDeviceResponse
{
}

public class UpdateDeviceTokenRequest
{
}

public class UpdateDeviceTokenResponse
{
}

public class GetDevicesResponse
{
}

public class DeviceInfo
{
}

/// <summary>A voicemail box the extension can read.</summary>
public class VoicemailBoxDto
{
    public Guid VoicemailId { get; set; }
    public string? Name { get; set; }
}

/// <summary>One voicemail message.</summary>
public class VoicemailItemDto
{
    public Guid Id { get; set; }
    public Guid VoicemailId { get; set; }
    public string CallerId { get; set; } = string.Empty;
    public int DurationSeconds { get; set; }
    public DateTime RecordedAt { get; set; }
    public bool IsRead { get; set; }
    public DateTime? ListenedAt { get; set; }
    public string? Transcription { get; set; }
}

public class VoicemailListResponseDto
{
    public List<VoicemailItemDto> Items { get; set; } = new();
}

public class VoicemailUserAccessDto
{
}

public class AddUserAccessRequest
{
}

/// <summary>An extension's voicemail settings (GET/PATCH /api/v1/voice/extensions/voicemail).</summary>
public class VoicemailSettingsDto
{
    public bool TranscribeVoicemails { get; set; }
    public string? NotificationEmail { get; set; }
    public int AnswerTimeoutSeconds { get; set; }
    /// <summary>The custom greeting; null when the built-in greeting plays.</summary>
    public AudioPromptDto? AudioPrompt { get; set; }
}

public class AudioPromptDto
{
    public Guid Id { get; set; }
    public string? Title { get; set; }
    public string? AudioUrl { get; set; }
}

public class UpdateVoicemailSettingsRequest
{
    public Guid? GreetingAudioId { get; set; }
    public bool? TranscribeVoicemails { get; set; }
    public string? NotificationEmail { get; set; }
    public int? AnswerTimeoutSeconds { get; set; }
}

public class UpdateVoicemailGreetingRequest
{
    public Guid? GreetingAudioId { get; set; }
}

/// <summary>An audio file in the tenant's library.</summary>
public class AudioLibraryItemDto
{
    public Guid Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public int DurationSeconds { get; set; }
    public string? PlayUrl { get; set; }

    /// <summary>Set by the picker while this item is playing; not part of the API body.</summary>
    [JsonIgnore]
    public bool IsPlaying { get; set; }

    public bool HasAudio => !string.IsNullOrEmpty(PlayUrl);

    public string DurationFormatted => TimeSpan.FromSeconds(DurationSeconds).ToString(@"m\:ss");
}

/// <summary>A text-to-speech voice.</summary>
public class VoiceArtistDto
{
    public Guid Id { get; set; }
    public string Name { get; set; } = string.Empty;
}

public class AudioGeneratePreviewRequest
{
    public string SimpleScript { get; set; } = string.Empty;
    public Guid ArtistId { get; set; }
}

public class AudioSaveRequest
{
    public string Name { get; set; } = string.Empty;
    public string SimpleScript { get; set; } = string.Empty;
    public Guid ArtistId { get; set; }
}
