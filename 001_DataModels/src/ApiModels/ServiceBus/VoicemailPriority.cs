/*
 * Voicemail priority; Normal is 0, so an unset value reads as Normal.
 */
namespace DataModels.ApiModels.ServiceBus;

public enum VoicemailPriority
{
    Normal = 0,
    Urgent = 1,
}
