/*
 * Pairs old and new state, so handlers can tell Reconnecting→Connected from Connecting→Connected.
 */
namespace Softphone.Shared.Services.Sip;

/// <summary>Raised by <see cref="WssSipConnection"/> on each state transition.</summary>
public sealed class WssConnectionStateChangedEventArgs : EventArgs
{
    public WssConnectionState Previous { get; }
    public WssConnectionState Current { get; }

    public WssConnectionStateChangedEventArgs(WssConnectionState previous, WssConnectionState current)
    {
        Previous = previous;
        Current = current;
    }
}
