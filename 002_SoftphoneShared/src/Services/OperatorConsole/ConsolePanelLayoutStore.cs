using System;
using System.Text.Json;

using Microsoft.Extensions.Logging;
using Softphone.Shared.Services.Interfaces;

namespace Softphone.Shared.Services.OperatorConsole;

/// <inheritdoc />
public sealed class ConsolePanelLayoutStore : IConsolePanelLayoutStore
{
    /// <summary>
    /// One key per phone system, so each system keeps its own arrangement.
    /// </summary>
    private const string KeyPrefix = "beacon.console.groups.";
    private readonly IStorageService _storage;
    private readonly ILogger<ConsolePanelLayoutStore>? _logger;

    public ConsolePanelLayoutStore(IStorageService storage, ILogger<ConsolePanelLayoutStore>? logger = null)
    {
        _storage = storage;
        _logger = logger;
    }

    /// <summary>
    /// Returns <see cref="ConsolePanelLayout.Default"/> when nothing is
    /// stored, the layout isn't valid JSON, or its shape doesn't survive
    /// deserialization cleanly. A panel arrangement is a cache of a user
    /// preference, not a source of truth — the only unrecoverable failure
    /// mode would be this throwing and taking the console page with it.
    /// </summary>
    public async Task<ConsolePanelLayout> LoadAsync(Guid phoneSystemId)
    {
        try
        {
            // A failing storage read is caught below like bad JSON, and falls back to the default.
            var json = await _storage.GetAsync<string>(Key(phoneSystemId)).ConfigureAwait(false);
            if (string.IsNullOrWhiteSpace(json))
            {
                return ConsolePanelLayout.Default();
            }

            // A JSON "null" document deserializes to null and also falls back to the default.
            return JsonSerializer.Deserialize<ConsolePanelLayout>(json) ?? ConsolePanelLayout.Default();
        }
        catch (Exception ex)
        {
            _logger?.LogWarning(ex, "Console panel layout could not be read; starting fresh.");
            // Any exception gives the default layout, so a corrupt entry stays stored until the
            // next save overwrites it.
            return ConsolePanelLayout.Default();
        }
    }

    // Best-effort: losing a layout save only means the next launch starts from
    // the open-container default, which is never worth surfacing as an error
    // on the page the operator is actively using.
    public async Task SaveAsync(Guid phoneSystemId, ConsolePanelLayout layout)
    {
        try
        {
            // Serialization errors are swallowed along with storage errors; only the log records a
            // failed save.
            var json = JsonSerializer.Serialize(layout);
            await _storage.SetAsync(Key(phoneSystemId), json).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            _logger?.LogWarning(ex, "Console panel layout could not be saved.");
        }
    }

    private static string Key(Guid phoneSystemId) => $"{KeyPrefix}{phoneSystemId:D}";
}
