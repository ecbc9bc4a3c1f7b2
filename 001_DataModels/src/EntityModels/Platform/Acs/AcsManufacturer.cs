namespace DataModels.EntityModels.Platform.Acs;

/// <summary>
/// A CPE maker known to the ACS, by OUI.
/// </summary>
public class AcsManufacturer
{
    public Guid Id { get; set; }
    public string Oui { get; set; } = string.Empty;
}
