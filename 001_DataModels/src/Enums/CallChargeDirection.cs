/*
 * Charge direction; Outbound is 0 here but 2 in the Enums CallDirection.
 */
namespace DataModels.Enums;

public enum CallChargeDirection
{
    Outbound = 0,
    Inbound = 1
}
