/*
 * An Order subtype whose constructor tags every new instance with the HostingAndDomains product
 * area.
 */
namespace DataModels.EntityModels.Commercial;

public class HostingOrder : Order
{
    public HostingOrder()
    {
        ProductArea = DataModels.Enums.ProductArea.HostingAndDomains;
    }
}
