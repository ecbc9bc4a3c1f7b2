namespace Softphone.Shared.Models.Accounts
{
    /// <summary>
    /// Account type enumeration.
    /// </summary>
    public enum AccountType
    {
        /// <summary>
        /// Traditional SIP account with username/password.
        /// </summary>
        SipCredentials = 0,

        /// <summary>
        /// OAuth-based account.
        /// </summary>
        OAuth = 1,

        /// <summary>
        /// Hybrid account with both SIP credentials and OAuth.
        /// </summary>
        Hybrid = 2
    }

    /// <summary>
    /// SIP transport protocol type.
    /// </summary>
    public enum SipTransport
    {
        /// <summary>
        /// UDP transport (connectionless, fast, no guarantee of delivery).
        /// </summary>
        UDP = 0,

        /// <summary>
        /// TCP transport (connection-oriented, reliable, ordered delivery).
        /// </summary>
        TCP = 1,

        /// <summary>
        /// TLS transport (encrypted TCP connection).
        /// </summary>
        TLS = 2,

        /// <summary>
        /// WebSocket transport (works through firewalls).
        /// </summary>
        WS = 3,

        /// <summary>
        /// Secure WebSocket transport (encrypted WebSocket).
        /// </summary>
        WSS = 4
    }
}
