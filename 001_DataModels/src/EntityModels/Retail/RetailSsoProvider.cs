namespace DataModels.EntityModels.Retail;

/// <summary>
/// The identity provider a self-serve trial/migrate was signed up with.
/// </summary>
public enum RetailSsoProvider
{
    /// <summary>
    /// Power-of-two values without [Flags], so a combined value prints as a bare number.
    /// </summary>
    Google = 1 << 0,
    Facebook = 1 << 1,
    Apple = 1 << 2,
}
