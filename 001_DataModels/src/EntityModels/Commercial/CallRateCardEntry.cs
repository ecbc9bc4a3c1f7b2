namespace DataModels.EntityModels.Commercial;

/// <summary>
/// One rate line of a call rate card.
/// </summary>
public class CallRateCardEntry
{
    public Guid Id { get; set; }
    public virtual RateCard? RateCard { get; set; }
    public Guid RateCardId { get; set; }
}
