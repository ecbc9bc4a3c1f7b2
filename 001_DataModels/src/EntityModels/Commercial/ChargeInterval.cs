/*
 * Charge intervals numbered 1 and 2; zero matches neither member.
 */
namespace DataModels.EntityModels.Commercial;

public enum ChargeInterval
{
    NRC = 1,

    MRC = 2
}
