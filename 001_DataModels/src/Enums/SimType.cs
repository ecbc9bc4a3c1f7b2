/*
 * Lists SIM form factors numbered 1 to 5. Each Description gives the display text, written with a
 * space where the member name has an underscore, such as MFF2_Nano.
 */
using System.ComponentModel;

namespace DataModels.Enums
{
    public enum SimType
    {
        [Description("eSIM")]
        ESIM = 1,
        
        [Description("MFF2 Nano")]
        MFF2_Nano = 2,
        
        [Description("MFF2 Standard")]
        MFF2_Standard = 3,
        
        [Description("MFF2 Industrial")]
        MFF2_Industrial = 4,
        
        [Description("MFF2 Micro")]
        MFF2_Micro = 5
    }
}
