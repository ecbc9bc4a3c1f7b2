namespace DataModels.EntityModels.Platform.SystemModules;

/// <summary>
/// One key of a voice menu (10 is "*", 11 is "#").
/// </summary>
public class IvrOption
{
    public Guid Id { get; set; }
    public int Key { get; set; }
    public string Name { get; set; } = string.Empty;
}
