namespace DataModels.Enums;

/// <summary>
/// SIP transport protocol for client connections.
/// </summary>
public enum SipTransportProtocol
{
    /// <summary>User Datagram Protocol.</summary>
    Udp,

    /// <summary>Transmission Control Protocol.</summary>
    Tcp,

    /// <summary>Transport Layer Security.</summary>
    Tls,

    /// <summary>WebSockets plaintext - for development and non-encrypted deployments.</summary>
    Ws,

    /// <summary>WebSockets over TLS - required for production WebRTC.</summary>
    Wss
}
