/*
 * SIP authentication modes; None is 0 and therefore the default.
 */
namespace DataModels.EntityModels.Platform;

public enum SipAuthMode
{
    None = 0,
    UsernamePassword = 1,
    IpAuth = 2,
    Certificate = 3
}
