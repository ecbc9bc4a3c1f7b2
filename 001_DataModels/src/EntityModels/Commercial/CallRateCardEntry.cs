namespace DataModels.EntityModels.Commercial;

public class CallRateCardEntry
{
    public Guid Id { get; set; }
    public virtual RateCard? RateCard { get; set; }
    public Guid RateCardId { get; set; }
}
