/*
 * Without the InitializeComponent call, this dictionary would stay empty of its XAML-declared
 * resources.
 */
namespace Softphone.Mobile.Core.Resources.Styles;

public partial class Spacing : ResourceDictionary
{
    public Spacing()
    {
        InitializeComponent();
    }
}
