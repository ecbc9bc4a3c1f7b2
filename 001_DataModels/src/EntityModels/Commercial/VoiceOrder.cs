/*
 * Order subtype whose constructor sets ProductArea to Voice.
 */
using DataModels.Enums;

namespace DataModels.EntityModels.Commercial;

public class VoiceOrder : Order
{
    public VoiceOrder()
    {
        ProductArea = ProductArea.Voice;
    }
}
