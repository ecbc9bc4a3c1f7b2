/*
 * Exception type with message-only and message-plus-cause constructors and no members of its own.
 */
namespace Softphone.Shared.Services
{
    public class StorageUnavailableException : Exception
    {
        public StorageUnavailableException(string message) : base(message) { }
        public StorageUnavailableException(string message, Exception innerException)
            : base(message, innerException) { }
    }
}
