namespace Softphone.Shared.Models.Messages
{
    /// <summary>
    /// Sent (WeakReferenceMessenger) when the transfer picker confirms a target: the number to
    /// transfer to, its display name and whether the transfer is blind or attended.
    /// </summary>
    public sealed record ContactSelectedForTransferMessage(string Number, string DisplayName, TransferMode Mode);
}
