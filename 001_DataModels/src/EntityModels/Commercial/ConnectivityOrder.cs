/*
 * Order subtype whose constructor sets ProductArea to Connectivity.
 */
using DataModels.Enums;

namespace DataModels.EntityModels.Commercial;

public class ConnectivityOrder : Order
{
    public ConnectivityOrder()
    {
        ProductArea = ProductArea.Connectivity;
    }
}
