/*
 * Rate card direction: upstream is 1 and downstream is 2; zero is unnamed.
 */
namespace DataModels.EntityModels.Commercial;

public enum RateCardType
{
    UPSTREAM = 1,

    DOWNSTREAM = 2
}
