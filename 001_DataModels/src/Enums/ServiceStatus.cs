/*
 * Lists service lifecycle states with implicit numbers 0 to 3. Pending is zero, so it is the
 * default.
 */
namespace DataModels.Enums
{
    public enum ServiceStatus
    {
        Pending,
        Active,
        Suspended,
        Ceased
    }
}
