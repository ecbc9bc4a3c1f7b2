/*
 * Declares two push-notification body types of the softphone API, both without members.
 */
namespace DataModels.ApiModels.SoftPhone;

public class PushTokenRegistrationRequest
{
}

public class PushNotificationSettingsDto
{
}
