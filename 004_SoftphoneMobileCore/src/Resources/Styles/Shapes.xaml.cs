/*
 * Constructing this dictionary runs InitializeComponent, loading the entries declared in its
 * paired XAML.
 */
namespace Softphone.Mobile.Core.Resources.Styles;

public partial class Shapes : ResourceDictionary
{
    public Shapes()
    {
        InitializeComponent();
    }
}
