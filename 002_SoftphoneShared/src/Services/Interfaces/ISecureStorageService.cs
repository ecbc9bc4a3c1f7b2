/*
 * A secure store of string values by key. Set and remove report their outcome as a bool.
 */
namespace Softphone.Shared.Services.Interfaces;

public interface ISecureStorageService
{
    Task<string?> GetAsync(string key);
    Task<bool> SetAsync(string key, string value);
    Task<bool> RemoveAsync(string key);
    Task RemoveAllAsync();
}
