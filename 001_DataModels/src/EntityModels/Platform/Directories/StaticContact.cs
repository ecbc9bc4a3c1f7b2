namespace DataModels.EntityModels.Platform.Directories;

public class StaticContact
{
    public Guid Id { get; set; }
    public virtual Directory? Directory { get; set; }
    public Guid DirectoryId { get; set; }
}
