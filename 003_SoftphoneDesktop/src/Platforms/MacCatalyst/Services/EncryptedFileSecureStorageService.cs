using System.Security.Cryptography;
using System.Text.Json;
using Microsoft.Extensions.Logging;
using Softphone.Shared.Services.Interfaces;

namespace Softphone.Desktop.Platforms.MacCatalyst.Services;

/// <summary>
/// Stores secrets in one AES-GCM encrypted file in the app's data folder (the folder MauiProgram
/// keeps the database in), instead of the Keychain that MacStorageService uses. The 256-bit key is
/// made on first use and kept in its own file beside the data, readable only by the user.
/// </summary>
public class EncryptedFileSecureStorageService : ISecureStorageService
{
    private readonly ILogger<EncryptedFileSecureStorageService>? _logger;
    private readonly SemaphoreSlim _lock = new(1, 1);
    private readonly string _dataPath;
    private readonly string _keyPath;

    public EncryptedFileSecureStorageService(ILogger<EncryptedFileSecureStorageService>? logger = null)
    {
        _logger = logger;
        var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "BeaconSoftphone");
        _dataPath = Path.Combine(folder, "secure-storage.bin");
        _keyPath = Path.Combine(folder, "secure-storage.key");
    }

    /// <summary>
    /// Returns null for a missing key and for a file that cannot be read or decrypted; callers
    /// cannot tell these apart.
    /// </summary>
    public async Task<string?> GetAsync(string key)
    {
        await _lock.WaitAsync();
        try
        {
            return Load().TryGetValue(key, out var value) ? value : null;
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Error reading secure value for {Key}", key);
            return null;
        }
        finally
        {
            _lock.Release();
        }
    }

    public async Task<bool> SetAsync(string key, string value)
    {
        await _lock.WaitAsync();
        try
        {
            var values = Load();
            values[key] = value;
            Save(values);
            return true;
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Error storing secure value for {Key}", key);
            return false;
        }
        finally
        {
            _lock.Release();
        }
    }

    /// <summary>
    /// Removing a key that is not there counts as success.
    /// </summary>
    public async Task<bool> RemoveAsync(string key)
    {
        await _lock.WaitAsync();
        try
        {
            var values = Load();
            if (values.Remove(key))
                Save(values);
            return true;
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Error removing secure value for {Key}", key);
            return false;
        }
        finally
        {
            _lock.Release();
        }
    }

    /// <summary>
    /// Deletes the data file; the key file stays for the next values.
    /// </summary>
    public async Task RemoveAllAsync()
    {
        await _lock.WaitAsync();
        try
        {
            File.Delete(_dataPath);
            _logger?.LogInformation("Removed all secure values");
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Error removing all secure values");
        }
        finally
        {
            _lock.Release();
        }
    }

    private Dictionary<string, string> Load()
    {
        if (!File.Exists(_dataPath))
            return new Dictionary<string, string>();

        // Layout: 12-byte nonce, 16-byte tag, then the encrypted JSON object of key/value pairs.
        var data = File.ReadAllBytes(_dataPath);
        var plain = new byte[data.Length - 28];
        using (var aes = new AesGcm(GetOrCreateKey(), 16))
        {
            aes.Decrypt(data.AsSpan(0, 12), data.AsSpan(28), data.AsSpan(12, 16), plain);
        }
        return JsonSerializer.Deserialize<Dictionary<string, string>>(plain) ?? new Dictionary<string, string>();
    }

    private void Save(Dictionary<string, string> values)
    {
        var plain = JsonSerializer.SerializeToUtf8Bytes(values);
        var data = new byte[28 + plain.Length];
        RandomNumberGenerator.Fill(data.AsSpan(0, 12));
        using (var aes = new AesGcm(GetOrCreateKey(), 16))
        {
            aes.Encrypt(data.AsSpan(0, 12), plain, data.AsSpan(28), data.AsSpan(12, 16));
        }
        // Written to a temporary file and moved over the old one, so a failed write never leaves
        // half a file.
        var temp = _dataPath + ".tmp";
        File.WriteAllBytes(temp, data);
        File.Move(temp, _dataPath, true);
    }

    private byte[] GetOrCreateKey()
    {
        if (File.Exists(_keyPath))
            return File.ReadAllBytes(_keyPath);

        Directory.CreateDirectory(Path.GetDirectoryName(_keyPath)!);
        var key = RandomNumberGenerator.GetBytes(32);
        File.WriteAllBytes(_keyPath, key);
        if (!OperatingSystem.IsWindows())
            File.SetUnixFileMode(_keyPath, UnixFileMode.UserRead | UnixFileMode.UserWrite);
        return key;
    }
}
