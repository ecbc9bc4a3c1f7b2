namespace Softphone.Shared
{
    /// <summary>
    /// Centralized SIP protocol constants for consistent values across the application.
    /// </summary>
    public static class SipConstants
    {
        /// <summary>
        /// Default user agent string for SIP messages.
        /// </summary>
        public const string DefaultUserAgent = "Beacon Softphone/1.0";

        /// <summary>
        /// Default registration expiry time in seconds (1 hour).
        /// </summary>
        public const int DefaultRegistrationExpiry = 3600;

        /// <summary>
        /// Default SIP port for UDP/TCP.
        /// </summary>
        public const int DefaultSipPort = 5060;

        /// <summary>
        /// Default SIP TLS port.
        /// </summary>
        public const int DefaultSipTlsPort = 5061;
    }
}
