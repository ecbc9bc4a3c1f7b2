namespace DataModels.Models;

/// <summary>
/// Context values a service hands to its organisation's pricing rules; empty means the stored
/// rates apply unchanged.
/// </summary>
public class PricingCriteria
{
}
