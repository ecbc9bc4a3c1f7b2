namespace DataModels.EntityModels.Commercial;

public enum TransactionType
{
    /// <summary>
    /// Rental is 0, so an unset type reads as Rental.
    /// </summary>
    Rental = 0,

    Call = 1,

    Setup = 2,

    Hardware = 3,

    Credit = 4,

    Adjustment = 5,

    /// <summary>
    /// A metered usage component over and above what its plan term includes.
    /// </summary>
    UsageOverage = 6
}
