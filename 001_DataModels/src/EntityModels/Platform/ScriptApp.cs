namespace DataModels.EntityModels.Platform;

public class ScriptApp
{
    public Guid Id { get; set; }
}
