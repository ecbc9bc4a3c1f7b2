/*
 * Order subtype whose constructor sets ProductArea to Sims.
 */
using DataModels.Enums;

namespace DataModels.EntityModels.Commercial;

public class SimOrder : Order
{
    public SimOrder()
    {
        ProductArea = ProductArea.Sims;
    }
}
