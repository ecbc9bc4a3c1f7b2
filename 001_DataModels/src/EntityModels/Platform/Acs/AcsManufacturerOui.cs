namespace DataModels.EntityModels.Platform.Acs;

/// <summary>
/// An extra OUI of a maker.
/// </summary>
public class AcsManufacturerOui
{
    public Guid Id { get; set; }
}
