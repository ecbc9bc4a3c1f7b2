/*
 * Re-applies the tab bar's current background color on the main thread whenever the app's theme
 * changes, so the navigation bar redraws.
 */
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Softphone.Mobile.Core.ViewModels;

namespace Softphone.Mobile.Core.Views.Shells;

public partial class BrandedShell : Shell
{
	public BrandedShell()
	{
		InitializeComponent();

		var app = Application.Current;
		if (app != null)
		{
			app.RequestedThemeChanged += (_, _) =>
				MainThread.BeginInvokeOnMainThread(ForceNavBarRedraw);
		}
	}

	private void ForceNavBarRedraw()
	{
		Color color = GetTabBarBackgroundColor(this);
		SetTabBarBackgroundColor(this, color);
	}
}
