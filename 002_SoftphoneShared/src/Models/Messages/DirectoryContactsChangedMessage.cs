namespace Softphone.Shared.Models.Messages
{
    /// <summary>
    /// Sent when a shared address book entry was added, edited or removed, so lists that show
    /// contact names reload them.
    /// </summary>
    public class DirectoryContactsChangedMessage
    {
    }
}
