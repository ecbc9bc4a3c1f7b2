/*
 * One allowance row: the minutes per month that a CallBundle grants for calls to one
 * DestinationGroup.
 */
namespace DataModels.EntityModels.Commercial;

public class CallBundleAllowance
{
    public Guid Id { get; set; }

    public Guid CallBundleId { get; set; }
    public virtual CallBundle CallBundle { get; set; } = null!;

    public Guid DestinationGroupId { get; set; }
    public virtual DestinationGroup DestinationGroup { get; set; } = null!;

    public int MinutesPerMonth { get; set; }
}
