/*
 * Combines three kinds of app storage: class-typed objects by string key, which may come back
 * null, secure string values, and named files that can sit in an optional folder. It also gives
 * the app data, cache and temp directory paths, and reports or clears the cache size.
 */
namespace Softphone.Shared.Services.Interfaces;

public interface IStorageService
{
    Task<T?> GetAsync<T>(string key) where T : class;
    Task SetAsync<T>(string key, T value) where T : class;
    Task<bool> RemoveAsync(string key);
    Task<bool> ContainsKeyAsync(string key);
    Task ClearAsync();

    Task<string?> GetSecureAsync(string key);
    Task SetSecureAsync(string key, string value);
    Task<bool> RemoveSecureAsync(string key);

    Task<string> SaveFileAsync(string fileName, byte[] data, string? folder = null);
    Task<byte[]?> ReadFileAsync(string fileName, string? folder = null);
    Task<bool> DeleteFileAsync(string fileName, string? folder = null);
    Task<bool> FileExistsAsync(string fileName, string? folder = null);
    Task<string[]> GetFilesAsync(string? folder = null);

    string GetAppDataDirectory();
    string GetCacheDirectory();
    string GetTempDirectory();

    Task<long> GetCacheSizeAsync();
    Task ClearCacheAsync();
}
