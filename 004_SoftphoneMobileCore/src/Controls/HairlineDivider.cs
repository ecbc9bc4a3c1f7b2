namespace Softphone.Mobile.Core.Controls;

/// <summary>
/// One-pixel separator line between list rows.
/// </summary>
public class HairlineDivider : BoxView
{
    public HairlineDivider()
    {
        HeightRequest = 1;
        VerticalOptions = LayoutOptions.End;
        SetDynamicResource(ColorProperty, "BorderSubtle");
    }
}
