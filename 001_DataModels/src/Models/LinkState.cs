/*
 * Link states have implicit numbers 0 to 4. Unknown is zero, so it is the default.
 */
namespace DataModels.Models;

public enum LinkState
{
    Unknown,
    Up,
    Down,
    Testing,
    Dormant
}
