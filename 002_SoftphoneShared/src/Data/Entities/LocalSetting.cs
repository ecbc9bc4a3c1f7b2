namespace Softphone.Shared.Data.Entities;

/// <summary>A key/value setting kept in the local database (table "Settings").</summary>
public class LocalSetting
{
    public string Key { get; set; } = string.Empty;
    public string Value { get; set; } = string.Empty;
}
