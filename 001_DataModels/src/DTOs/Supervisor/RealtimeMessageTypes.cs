namespace DataModels.DTOs.Supervisor;

/// <summary>
/// String-keyed wire-format discriminator for realtime client and server messages.
/// The enclosing object's other properties are opaque per message type.
///
/// ZONE STATE, NOT ALARM STATE. Restore-on-close, the bell timer, and acknowledgement
/// are client state - the appliance reports that a zone is open and nothing more.
/// Deliberate: if the appliance suppresses reopen events per-account, every other
/// consumer of this port misses reopens.
/// </summary>
public static class RealtimeMessageTypes
{
    // Client -> server.
    public const string Subscribe = "subscribe";
    /// <summary>
    /// Client to server, paired with Subscribe.
    /// </summary>
    public const string Unsubscribe = "unsubscribe";
    public const string Ping = "ping";

    // Server -> client.
    public const string Pong = "pong";
    /// <summary>
    /// Server events use dotted "area.event" strings, and clients match them exactly.
    /// </summary>
    public const string DeviceOnline = "device.online";
    public const string DeviceOffline = "device.offline";
    public const string DeviceHeartbeat = "device.heartbeat";
    public const string DeviceConfigChanged = "device.config.changed";
    /// <summary>
    /// This shares its name with the PanelState enum. Inside this namespace, qualify the class to
    /// avoid ambiguity.
    /// </summary>
    public const string PanelState = "panel.state";
    public const string ZoneState = "zone.state";

    /// <summary>
    /// Server to client, unlike KeypadInput below.
    /// </summary>
    public const string KeypadFrame = "keypad.frame";

    /// <summary>Keypad key, client -> server.</summary>
    public const string KeypadInput = "keypad.input";

    /// <summary>
    /// Server to client.
    /// </summary>
    public const string EventLog = "event.log";
}
