// Stands in for the Mac's login keychain behind Security.framework's SecKeyChain / SecRecord:
// generic-password items (service, account, data) kept in the file
// <local application data>/MacHost/login.keychain.json.
using System.Text.Json;
using Foundation;

namespace Security;

public enum SecKind
{
    InternetPassword,
    GenericPassword,
    Certificate,
    Key,
    Identity,
}

public enum SecAccessible
{
    Invalid,
    WhenUnlocked,
    AfterFirstUnlock,
    WhenUnlockedThisDeviceOnly,
    AfterFirstUnlockThisDeviceOnly,
    WhenPasscodeSetThisDeviceOnly,
}

public enum SecStatusCode
{
    Success = 0,
    Param = -50,
    DuplicateItem = -25299,
    ItemNotFound = -25300,
}

public class SecRecord : NSObject
{
    public SecRecord(SecKind secKind) => Kind = secKind;

    public SecKind Kind { get; }

    public string? Service { get; set; }

    public string? Account { get; set; }

    public bool UseDataProtectionKeychain { get; set; }

    public NSData? ValueData { get; set; }

    public SecAccessible Accessible { get; set; }
}

public static class SecKeyChain
{
    private static readonly object _lock = new();
    private static readonly string _path = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "MacHost", "login.keychain.json");

    public static SecRecord? QueryAsRecord(SecRecord query, out SecStatusCode result)
    {
        lock (_lock)
        {
            var item = Load().FirstOrDefault(i => Matches(i, query));
            result = item == null ? SecStatusCode.ItemNotFound : SecStatusCode.Success;
            return item == null ? null : new SecRecord(query.Kind)
            {
                Service = item.Service,
                Account = item.Account,
                ValueData = NSData.FromArray(Convert.FromBase64String(item.Data)),
            };
        }
    }

    public static SecStatusCode Add(SecRecord record)
    {
        lock (_lock)
        {
            var items = Load();
            if (items.Any(i => Matches(i, record)))
                return SecStatusCode.DuplicateItem;
            items.Add(new Item(record.Kind, record.Service, record.Account, Convert.ToBase64String(record.ValueData?.ToArray() ?? [])));
            Save(items);
            return SecStatusCode.Success;
        }
    }

    /// <summary>
    /// Removes every item the record matches; attributes the record leaves unset match anything.
    /// </summary>
    public static SecStatusCode Remove(SecRecord record)
    {
        lock (_lock)
        {
            var items = Load();
            if (items.RemoveAll(i => Matches(i, record)) == 0)
                return SecStatusCode.ItemNotFound;
            Save(items);
            return SecStatusCode.Success;
        }
    }

    private static bool Matches(Item item, SecRecord query)
    {
        return item.Kind == query.Kind
            && (query.Service == null || item.Service == query.Service)
            && (query.Account == null || item.Account == query.Account);
    }

    private static List<Item> Load()
    {
        return File.Exists(_path) ? JsonSerializer.Deserialize<List<Item>>(File.ReadAllText(_path)) ?? new() : new();
    }

    private static void Save(List<Item> items)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(_path)!);
        File.WriteAllText(_path, JsonSerializer.Serialize(items));
    }

    /// <summary>
    /// An item keeps only kind, service, account and data, so Accessible and
    /// UseDataProtectionKeychain are dropped in this stub, whereas the Mac keychain keeps an item's
    /// accessibility class with it.
    /// </summary>
    private sealed record Item(SecKind Kind, string? Service, string? Account, string Data);
}
