/*
 * Addon subtype that adds no fields to the base.
 */
namespace DataModels.EntityModels.Commercial;

public class SimpleAddon : Addon
{
}
