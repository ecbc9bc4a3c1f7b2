/*
 * Code-behind that fills this resource dictionary from its XAML markup when constructed.
 */
namespace Softphone.Mobile.Core.Resources.Styles;

public partial class SemanticColors : ResourceDictionary
{
    public SemanticColors()
    {
        InitializeComponent();
    }
}
