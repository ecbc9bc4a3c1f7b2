namespace Softphone.Shared.Services
{
    /// <summary>
    /// Reason reported to the system call UI when a call ends.
    /// </summary>
    public enum CallKitEndReason
    {
        /// <summary>
        /// RemoteEnded is 0, so an uninitialised value reports a normal remote hang-up.
        /// </summary>
        RemoteEnded = 0,
        Unanswered = 1,
        Failed = 2,
        /// <summary>Ended before anything was shown or answered: removed without a missed-call entry.</summary>
        Cancelled = 3
    }
}
