namespace DataModels.EntityModels.Platform.SystemModules;

public class IvrOption
{
    public Guid Id { get; set; }
    public int Key { get; set; }
    public string Name { get; set; } = string.Empty;
}
