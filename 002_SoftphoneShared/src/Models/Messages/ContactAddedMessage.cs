namespace Softphone.Shared.Models.Messages
{
    /// <summary>
    /// Sent (WeakReferenceMessenger) after a contact was added or edited. DirectoryId names the
    /// shared address book it went to; null for the handset's own address book.
    /// </summary>
    public sealed class ContactAddedMessage
    {
        public Guid? DirectoryId { get; init; }
    }
}
