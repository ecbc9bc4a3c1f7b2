/*
 * A keypad content view whose code-behind does nothing beyond loading its XAML-declared layout.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Storage;
using Microsoft.Maui.Layouts;
using Microsoft.Maui.Media;
using Microsoft.Maui.Platform;

namespace Softphone.Mobile.Core.Views;

public partial class DtmfKeypadPopup : ContentView
{
	public DtmfKeypadPopup()
	{
		// Builds the controls declared in the paired XAML; without this call the view would render
		// empty.
		InitializeComponent();
	}
}
