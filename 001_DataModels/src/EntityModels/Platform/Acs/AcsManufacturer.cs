namespace DataModels.EntityModels.Platform.Acs;

public class AcsManufacturer
{
    public Guid Id { get; set; }
    public string Oui { get; set; } = string.Empty;
}
