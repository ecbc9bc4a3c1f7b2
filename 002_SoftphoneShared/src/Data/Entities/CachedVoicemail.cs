/*
 * Row shape of cached voicemail messages. Id is a local key, while VoicemailItemId is unique, so
 * each message is held once.
 */
namespace Softphone.Shared.Data.Entities;

/// <summary>A voicemail message cached locally (table "Voicemails").</summary>
public class CachedVoicemail
{
    public int Id { get; set; }
    public Guid VoicemailItemId { get; set; }
    public Guid VoicemailBoxId { get; set; }
    public string CallerNumber { get; set; } = string.Empty;
    public int DurationSeconds { get; set; }
    public DateTime ReceivedDate { get; set; }
    public string? LocalFilePath { get; set; }
    /// <summary>
    /// IsRead is indexed, so unread messages can be filtered without scanning the table.
    /// </summary>
    public bool IsRead { get; set; }
    public string? Transcription { get; set; }
    public DateTime LastSynced { get; set; }
}
