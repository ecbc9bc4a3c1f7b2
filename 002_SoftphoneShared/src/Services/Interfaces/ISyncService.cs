/*
 * Synchronizes contacts, call history and voicemails, each alone or all together, and returns a
 * SyncResult. Call history can be limited by a since time, and the last sync time is kept per data
 * type name.
 */
namespace Softphone.Shared.Services.Interfaces;

public interface ISyncService
{
    Task<SyncResult> SyncAllAsync(CancellationToken cancellationToken = default);
    Task<SyncResult> SyncContactsAsync(CancellationToken cancellationToken = default);
    Task<SyncResult> SyncCallHistoryAsync(DateTime? since = null, CancellationToken cancellationToken = default);
    Task<SyncResult> SyncVoicemailsAsync(CancellationToken cancellationToken = default);
    Task<DateTime?> GetLastSyncTimeAsync(string dataType);
    Task ClearAllDataAsync();
}
