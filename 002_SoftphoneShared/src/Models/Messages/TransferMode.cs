namespace Softphone.Shared.Models.Messages
{
    /// <summary>
    /// Transfer mode enumeration.
    /// </summary>
    public enum TransferMode
    {
        /// <summary>
        /// Blind is the first member and therefore the default(TransferMode) value.
        /// </summary>
        Blind,
        Attended
    }
}
