namespace DataModels.EntityModels.Platform;

/// <summary>
/// A script application.
/// </summary>
public class ScriptApp
{
    public Guid Id { get; set; }
}
