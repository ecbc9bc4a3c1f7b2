/*
 * Records for realtime messages: an envelope with device id, timestamp and type string wrapping
 * panel, zone, keypad or event-log payloads.
 */
using System;

namespace DataModels.DTOs.Supervisor;

public sealed record RealtimeEnvelope(int V, string Type, int DeviceId, DateTimeOffset Ts, object Payload);
/// <summary>
/// AreaId is nullable, so a panel state may carry no area.
/// </summary>
public sealed record PanelStatePayload(PanelState State, int? AreaId);
public sealed record ZoneStatePayload(int ZoneId, ZoneState State);
public sealed record KeypadInputPayload(string Key);
public sealed record EventLogPayload(EventDto Event);
