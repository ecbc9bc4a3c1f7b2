namespace Softphone.Shared.Models.Messages
{
    /// <summary>
    /// Sent (WeakReferenceMessenger) after a shared address book's contacts changed, so caches of
    /// contact names are dropped and lists reload.
    /// </summary>
    public sealed class DirectoryContactsChangedMessage
    {
    }
}
