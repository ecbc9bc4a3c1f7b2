/*
 * Rate card entry kinds: an absolute price, or a markup by amount.
 */
namespace DataModels.EntityModels.Commercial;

public enum CallRateCardEntryType
{
    Absolute = 1,

    MarkupByAmount = 2
}
