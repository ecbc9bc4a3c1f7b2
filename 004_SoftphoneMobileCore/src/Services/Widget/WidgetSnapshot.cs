/*
 * Defines immutable records that System.Text.Json turns into the JSON shared with the widget: a
 * status snapshot, and a favourites file holding a list of contacts. Each property carries a fixed
 * JSON key, so renaming a C# member leaves the format unchanged, but editing a JsonPropertyName
 * string breaks readers expecting the old key.
 */
using System.Text.Json.Serialization;

namespace Softphone.Mobile.Core.Services.Widget;

/// <summary>
/// App-side JSON snapshot shared with the widget. Field names are fixed by the
/// <see cref="JsonPropertyNameAttribute"/> on each member.
/// </summary>
public sealed record WidgetSnapshot(
    [property: JsonPropertyName("version")] int Version,
    [property: JsonPropertyName("generatedAt")] DateTimeOffset GeneratedAt,
    [property: JsonPropertyName("accountId")] string? AccountId,
    [property: JsonPropertyName("displayName")] string? DisplayName,
    [property: JsonPropertyName("missedCallCount")] int MissedCallCount,
    [property: JsonPropertyName("unreadVoicemailCount")] int UnreadVoicemailCount,
    [property: JsonPropertyName("presence")] string Presence,
    [property: JsonPropertyName("isRegistered")] bool IsRegistered)
{
    /// <summary>Current schema version. Bump together with the widget extension.</summary>
    public const int CurrentVersion = 1;

    /// <summary>
    /// Builds a no-account placeholder stamped with the caller's time and CurrentVersion: both
    /// counts zero, presence "offline", not registered.
    /// </summary>
    public static WidgetSnapshot Empty(DateTimeOffset now) => new(
        Version: CurrentVersion,
        GeneratedAt: now,
        AccountId: null,
        DisplayName: null,
        MissedCallCount: 0,
        UnreadVoicemailCount: 0,
        Presence: "offline",
        IsRegistered: false);
}

/// <summary>
/// Uses the same version and generatedAt keys as the snapshot, though nothing here ties its version
/// to CurrentVersion.
/// </summary>
public sealed record WidgetFavouritesFile(
    [property: JsonPropertyName("version")] int Version,
    [property: JsonPropertyName("generatedAt")] DateTimeOffset GeneratedAt,
    [property: JsonPropertyName("favourites")] IReadOnlyList<WidgetFavourite> Favourites);

/// <summary>
/// AvatarPath is the only nullable field; Presence is a free-form string like the snapshot's.
/// </summary>
public sealed record WidgetFavourite(
    [property: JsonPropertyName("id")] string Id,
    [property: JsonPropertyName("name")] string Name,
    [property: JsonPropertyName("number")] string Number,
    [property: JsonPropertyName("avatarPath")] string? AvatarPath,
    [property: JsonPropertyName("presence")] string Presence);
