namespace Softphone.Shared.Services.Interfaces;

/// <summary>Coarse-grained network reachability.</summary>
public enum NetworkReachability
{
    /// <summary>The platform has no connectivity information.</summary>
    Unknown,
    /// <summary>
    /// No network access at all.
    /// </summary>
    None,
    /// <summary>
    /// Only a local network is reachable, with no internet.
    /// </summary>
    Local,
    Internet,
}

/// <summary>
/// Watches network reachability and raises a change event.
/// </summary>
public interface IConnectivityMonitor
{
    /// <summary>
    /// The latest known reachability. ReachabilityChanged fires when this changes.
    /// </summary>
    NetworkReachability CurrentAccess { get; }

    /// <summary>Description of the current connection profiles, for diagnostics.</summary>
    string CurrentProfilesDescription { get; }

    event EventHandler<ReachabilityChangedEventArgs> ReachabilityChanged;
}
