/*
 * Keeps typed objects as JSON strings in the default preference store, secret strings in the
 * secure store, and byte files in folders under the app data directory. Apart from the secure get
 * and set and the file read and write, each Task-returning member does its work synchronously and
 * returns a completed task. File members build each path from the folder picked by ResolveFolder
 * plus the given file name, and the cache members cover the whole cache directory tree.
 */
using System.Text.Json;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Storage;
using Softphone.Shared.Services.Interfaces;

namespace Softphone.Shared.Services;

/// <summary>
/// App storage on MAUI Essentials: values as JSON in <see cref="Preferences"/>, secrets in
/// <see cref="SecureStorage"/>, files under the app data directory. A platform may keep the secrets
/// elsewhere by overriding the secure members.
/// </summary>
public class PreferencesStorageService : IStorageService
{
    /// <summary>
    /// Optional; without it, unreadable stored values are dropped with no warning.
    /// </summary>
    private readonly ILogger<PreferencesStorageService>? _logger;

    public PreferencesStorageService(ILogger<PreferencesStorageService>? logger = null)
    {
        _logger = logger;
    }

    public Task<T?> GetAsync<T>(string key) where T : class
    {
        // A missing key and a stored empty string both come back as null.
        var json = Preferences.Default.Get<string?>(key, null);
        if (string.IsNullOrEmpty(json))
        {
            return Task.FromResult<T?>(null);
        }

        // Deserialize can itself give null, for example for the text null that SetAsync writes for
        // a null value.
        try
        {
            return Task.FromResult(JsonSerializer.Deserialize<T>(json));
        }
        catch (JsonException ex)
        {
            // Only malformed JSON is caught; the bad entry stays stored and will fail the same way
            // on the next read.
            _logger?.LogWarning(ex, "Stored value for {Key} could not be read", key);
            return Task.FromResult<T?>(null);
        }
    }

    public Task SetAsync<T>(string key, T value) where T : class
    {
        // Overwrites any earlier value under the key.
        Preferences.Default.Set(key, JsonSerializer.Serialize(value));
        return Task.CompletedTask;
    }

    public Task<bool> RemoveAsync(string key)
    {
        // Checked before removing, so the result says whether there was anything to remove.
        var existed = Preferences.Default.ContainsKey(key);
        Preferences.Default.Remove(key);
        return Task.FromResult(existed);
    }

    public Task<bool> ContainsKeyAsync(string key) => Task.FromResult(Preferences.Default.ContainsKey(key));

    public Task ClearAsync()
    {
        // Empties the whole default preference store, not only keys set by SetAsync; secure values
        // and files are untouched.
        Preferences.Default.Clear();
        return Task.CompletedTask;
    }

    /// <summary>
    /// The secure members store raw strings with no JSON step, unlike the preference members.
    /// </summary>
    public virtual Task<string?> GetSecureAsync(string key) => SecureStorage.Default.GetAsync(key);

    public virtual Task SetSecureAsync(string key, string value) => SecureStorage.Default.SetAsync(key, value);

    public virtual Task<bool> RemoveSecureAsync(string key) => Task.FromResult(SecureStorage.Default.Remove(key));

    public async Task<string> SaveFileAsync(string fileName, byte[] data, string? folder = null)
    {
        var directory = ResolveFolder(folder);
        // Creates the folder and any missing parents first; an existing file of the same name is
        // overwritten.
        Directory.CreateDirectory(directory);
        var path = Path.Combine(directory, fileName);
        await File.WriteAllBytesAsync(path, data);
        return path;
    }

    public async Task<byte[]?> ReadFileAsync(string fileName, string? folder = null)
    {
        var path = Path.Combine(ResolveFolder(folder), fileName);
        // A missing file gives null rather than an exception.
        return File.Exists(path) ? await File.ReadAllBytesAsync(path) : null;
    }

    public Task<bool> DeleteFileAsync(string fileName, string? folder = null)
    {
        var path = Path.Combine(ResolveFolder(folder), fileName);
        if (!File.Exists(path))
        {
            return Task.FromResult(false);
        }

        File.Delete(path);
        return Task.FromResult(true);
    }

    public Task<bool> FileExistsAsync(string fileName, string? folder = null) =>
        Task.FromResult(File.Exists(Path.Combine(ResolveFolder(folder), fileName)));

    public Task<string[]> GetFilesAsync(string? folder = null)
    {
        var directory = ResolveFolder(folder);
        // Returns bare file names, the form the fileName parameters take, without subfolder
        // contents; a missing folder gives an empty array.
        return Task.FromResult(Directory.Exists(directory)
            ? Directory.GetFiles(directory).Select(Path.GetFileName).ToArray()!
            : Array.Empty<string>());
    }

    public string GetAppDataDirectory() => FileSystem.AppDataDirectory;

    public string GetCacheDirectory() => FileSystem.CacheDirectory;

    public string GetTempDirectory() => Path.GetTempPath();

    public Task<long> GetCacheSizeAsync()
    {
        var directory = new DirectoryInfo(GetCacheDirectory());
        // Sums file lengths in the cache tree, subfolders included; a missing cache directory
        // counts as 0.
        return Task.FromResult(directory.Exists
            ? directory.EnumerateFiles("*", SearchOption.AllDirectories).Sum(f => f.Length)
            : 0L);
    }

    public Task ClearCacheAsync()
    {
        var directory = new DirectoryInfo(GetCacheDirectory());
        if (directory.Exists)
        {
            // Deletes files only; the subfolders are left in place.
            foreach (var file in directory.EnumerateFiles("*", SearchOption.AllDirectories))
            {
                file.Delete();
            }
        }
        return Task.CompletedTask;
    }

    /// <summary>
    /// For folder "logs" the result is the app data directory joined with "logs"; null or empty
    /// gives the app data directory itself.
    /// </summary>
    private string ResolveFolder(string? folder) =>
        string.IsNullOrEmpty(folder) ? GetAppDataDirectory() : Path.Combine(GetAppDataDirectory(), folder);
}
