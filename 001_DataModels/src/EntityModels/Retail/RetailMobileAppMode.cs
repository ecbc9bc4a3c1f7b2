/*
 * Retail mobile app modes; GenericBeacon is 0 and therefore the default.
 */
namespace DataModels.EntityModels.Retail;

public enum RetailMobileAppMode
{
    GenericBeacon = 0,
    DedicatedApp = 1,
    WebOnly = 2,
}
