namespace Softphone.Mobile.Core.Services.Storage;

/// <summary>
/// Secure key/value store. Two key kinds:
/// <list type="bullet">
///   <item><description><c>Set*</c>/<c>Get*</c>: arbitrary serialisable values.</description></item>
///   <item><description><c>SetSecure*</c>/<c>GetSecure*</c>: raw strings flagged secure — passwords, tokens and other secrets.</description></item>
/// </list>
/// </summary>
public interface ISecureStorageService
{
    /// <summary>
    /// Constrained to reference types, so a missing key can come back as null.
    /// </summary>
    Task<T?> GetAsync<T>(string key) where T : class;

    Task SetAsync<T>(string key, T value) where T : class;

    Task RemoveAsync(string key);

    Task<bool> ContainsKeyAsync(string key);

    /// <summary>
    /// Clears the serialised values; secure entries are removed one by one with RemoveSecureAsync.
    /// </summary>
    Task ClearAsync();

    /// <summary>
    /// The secure getters and setters hold raw strings for passwords and tokens, kept apart from
    /// the serialised values above.
    /// </summary>
    Task<string?> GetSecureAsync(string key);

    Task SetSecureAsync(string key, string value);

    Task RemoveSecureAsync(string key);
}
