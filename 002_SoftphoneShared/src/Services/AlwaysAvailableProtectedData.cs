/*
 * Reports protected-data storage as ready at all times and declares BecameAvailable without ever
 * raising it.
 */
namespace Softphone.Shared.Services;

using Interfaces;

public class AlwaysAvailableProtectedData : IProtectedDataAvailability
{
    public bool IsAvailable => true;
#pragma warning disable CS0067
    public event EventHandler? BecameAvailable;
#pragma warning restore CS0067
}
