namespace DataModels.Enums;

/// <summary>
/// Pre-configured token lifetime options.
/// </summary>
public enum TokenLifetime
{
    /// <summary>24 hours</summary>
    TwentyFourHours = 1,
    /// <summary>7 days</summary>
    SevenDays = 7,
    /// <summary>30 days</summary>
    OneMonth = 30,
    /// <summary>365 days</summary>
    OneYear = 365
}
