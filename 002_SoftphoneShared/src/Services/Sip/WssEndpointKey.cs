namespace Softphone.Shared.Services.Sip;

/// <summary>
/// Identifies one pooled secure WebSocket connection: host, port and path of the SIP server.
/// Two keys that differ only in path name separate connections.
/// </summary>
public readonly record struct WssEndpointKey(string Host, int Port, string Path)
{
    /// <summary>The wss:// URI the channel connects to.</summary>
    public Uri ToWssUri() => new UriBuilder("wss", Host, Port, Path).Uri;

    public override string ToString() => ToWssUri().ToString();
}
