using Softphone.Shared.Models.Api;

namespace Softphone.Shared.Services.Interfaces;

/// <summary>
/// Voicemail service interface.
/// </summary>
public interface IVoicemailService
{
    /// <summary>
    /// Event raised when unread voicemail count changes.
    /// </summary>
    event EventHandler<int>? UnreadCountChanged;

    /// <summary>
    /// Event raised when a voicemail is received.
    /// </summary>
    event EventHandler<VoicemailItemDto>? VoicemailReceived;

    /// <summary>
    /// Event raised when a voicemail is deleted.
    /// </summary>
    event EventHandler<Guid>? VoicemailDeleted;

    /// <summary>
    /// Gets list of voicemail boxes for an extension.
    /// </summary>
    Task<List<VoicemailBoxDto>> GetVoicemailBoxesAsync(Guid extensionId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets a dictionary of extension IDs to their voicemail boxes.
    /// </summary>
    Task<Dictionary<Guid, List<VoicemailBoxDto>>> GetVoicemailBoxesForAllExtensionsAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets a dictionary of extension IDs to their total unread voicemail counts.
    /// </summary>
    Task<Dictionary<Guid, int>> GetUnreadCountsForAllExtensionsAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets voicemail items (messages) for an extension and voicemail box.
    /// </summary>
    /// <param name="voicemailId">Voicemail box ID</param>
    /// <param name="limit">Maximum number of items to return (default 50)</param>
    Task<List<VoicemailItemDto>> GetVoicemailItemsAsync(Guid extensionId, Guid voicemailId, int? limit = 50, CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets a single voicemail item by ID.
    /// </summary>
    Task<VoicemailItemDto?> GetVoicemailItemAsync(Guid extensionId, Guid voicemailItemId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets the count of unread voicemail items.
    /// </summary>
    Task<int> GetUnreadCountAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Marks a voicemail item as listened.
    /// </summary>
    Task MarkAsListenedAsync(Guid extensionId, Guid voicemailItemId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Marks a voicemail item as unread.
    /// </summary>
    Task MarkAsUnreadAsync(Guid extensionId, Guid voicemailItemId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Deletes a voicemail item.
    /// </summary>
    Task DeleteVoicemailAsync(Guid extensionId, Guid voicemailItemId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets voicemail audio URL for playback.
    /// </summary>
    Task<string> GetVoicemailAudioUrlAsync(Guid extensionId, Guid voicemailItemId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Downloads voicemail audio file.
    /// </summary>
    Task<Stream?> DownloadVoicemailAudioAsync(Guid extensionId, Guid voicemailItemId, CancellationToken cancellationToken = default);
}
