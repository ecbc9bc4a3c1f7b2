namespace Softphone.Shared.Services.Interfaces;

/// <summary>
/// Reports whether protected data (e.g. the secure store) is currently accessible,
/// and raises an event once it becomes available.
/// </summary>
public interface IProtectedDataAvailability
{
    /// <summary>
    /// Check this before reading protected data, or wait for BecameAvailable.
    /// </summary>
    bool IsAvailable { get; }

    event EventHandler? BecameAvailable;
}
