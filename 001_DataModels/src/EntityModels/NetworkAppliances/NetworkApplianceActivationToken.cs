/*
 * Entity row for a licence's activation token, kept only as a hash, with a required licence key
 * and a nullable key to the consuming instance.
 */
namespace DataModels.EntityModels.NetworkAppliances;

/// <summary>
/// Token that activates a network appliance.
/// </summary>
public class NetworkApplianceActivationToken
{
    public Guid Id { get; set; }
    public virtual NetworkApplianceLicence? NetworkApplianceLicence { get; set; }
    public virtual NetworkApplianceInstance? ConsumedByInstance { get; set; }
    public string TokenHash { get; set; } = string.Empty;
    public Guid NetworkApplianceLicenceId { get; set; }
    public Guid? ConsumedByInstanceId { get; set; }
}
