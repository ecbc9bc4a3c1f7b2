namespace Softphone.Mobile.Core.Services.Widget;

/// <summary>
/// Writes the payloads (snapshot, favourites, recents) the platform widget reads.
/// Implementations are platform-specific so the interface stays platform-agnostic.
/// </summary>
public interface IWidgetSnapshotWriter
{
    /// <summary>
    /// Each payload is written separately, so the snapshot, favourites and recents can be refreshed
    /// independently.
    /// </summary>
    Task WriteSnapshotAsync(WidgetSnapshot snapshot, CancellationToken ct = default);

    Task WriteFavouritesAsync(IReadOnlyList<WidgetFavourite> favourites, CancellationToken ct = default);

    Task WriteRecentsAsync(IReadOnlyList<WidgetRecentCall> recents, CancellationToken ct = default);

    /// <summary>
    /// Removes the data the widget reads, leaving it with nothing to show.
    /// </summary>
    Task ClearAsync(CancellationToken ct = default);
}
