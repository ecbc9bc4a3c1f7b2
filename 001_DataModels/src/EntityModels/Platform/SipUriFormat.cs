/*
 * SIP URI formats numbered 1 to 3; zero matches no member.
 */
namespace DataModels.EntityModels.Platform;

public enum SipUriFormat
{
    NumberAtHost = 1,
    NumberWithPrefixAtHost = 2,
    Custom = 3
}
