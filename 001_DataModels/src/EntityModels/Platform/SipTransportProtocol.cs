/*
 * SIP transports UDP, TCP and TLS, numbered 1 to 3.
 */
namespace DataModels.EntityModels.Platform;

public enum SipTransportProtocol
{
    UDP = 1,
    TCP = 2,
    TLS = 3
}
