/*
 * Recording kinds numbered from 1, so zero matches no member.
 */
namespace DataModels.ApiModels.ServiceBus;

public enum RecordingType
{
    FullCall = 1,
    Voicemail = 2,
    Announcement = 3,
    Conference = 4,
}
