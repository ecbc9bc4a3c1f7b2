/*
 * Builds this MAUI resource dictionary from the entries in its paired XAML markup.
 */
using Microsoft.Maui.Controls;

namespace Softphone.Mobile.Core.Resources.Styles;

public partial class ControlStyles : ResourceDictionary
{
    public ControlStyles ()
    {
        InitializeComponent();
    }
}
