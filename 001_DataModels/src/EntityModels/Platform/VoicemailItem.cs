/*
 * Ties a voicemail message to a recording and a call by id; its voicemail box id is optional.
 */
namespace DataModels.EntityModels.Platform;

/// <summary>
/// A voicemail message.
/// </summary>
public class VoicemailItem
{
    public Guid Id { get; set; }
    public Guid? VoicemailId { get; set; }
    public DateTime RecordedAt { get; set; }
    public Guid RecordingId { get; set; }
    public Guid CallId { get; set; }
}
