namespace DataModels.EntityModels.Platform.Acs;

public class AcsManufacturerOui
{
    public Guid Id { get; set; }
}
