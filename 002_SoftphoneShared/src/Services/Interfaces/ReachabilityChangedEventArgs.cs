namespace Softphone.Shared.Services.Interfaces;

/// <summary>
/// Raised by <see cref="IConnectivityMonitor"/> when reachability changes.
/// </summary>
public class ReachabilityChangedEventArgs : EventArgs
{
    public ReachabilityChangedEventArgs(NetworkReachability access) => Access = access;

    public NetworkReachability Access { get; }
}
