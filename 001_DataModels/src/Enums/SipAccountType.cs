/*
 * Lists two SIP account authentication kinds. SipCredentials is zero, so it is the default.
 */
namespace DataModels.Enums;

public enum SipAccountType
{
    SipCredentials = 0,
    OAuth = 1
}
