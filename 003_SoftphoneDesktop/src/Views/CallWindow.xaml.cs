/*
 * A .NET MAUI page whose layout comes from its XAML markup.
 */
namespace Softphone.Desktop.Views;

using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

public partial class CallWindow : ContentPage
{
    public CallWindow()
    {
        // Builds the XAML-declared controls; without this call the page shows nothing.
        InitializeComponent();
    }
}
