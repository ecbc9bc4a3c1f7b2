namespace Softphone.Shared.Models.Sip
{
    /// <summary>
    /// Lifecycle state of a SIP registration.
    /// </summary>
    public enum SipRegistrationState
    {
        /// <summary>
        /// Numeric values are explicit, so persisted or serialized states keep their meaning if
        /// members are reordered.
        /// </summary>
        Unregistered = 0,
        Registering = 1,
        Registered = 2,
        Failed = 3,
        Expired = 4,
        Unregistering = 5
    }
}
