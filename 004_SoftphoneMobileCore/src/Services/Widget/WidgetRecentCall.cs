using System.Text.Json.Serialization;

namespace Softphone.Mobile.Core.Services.Widget;

/// <summary>
/// One entry of the widget's recent-calls list. Name may be null when the caller is unknown.
/// </summary>
public sealed record WidgetRecentCall(
    [property: JsonPropertyName("id")] string Id,
    [property: JsonPropertyName("name")] string? Name,
    [property: JsonPropertyName("number")] string Number,
    [property: JsonPropertyName("isMissed")] bool IsMissed,
    [property: JsonPropertyName("startedAt")] DateTimeOffset StartedAt);
