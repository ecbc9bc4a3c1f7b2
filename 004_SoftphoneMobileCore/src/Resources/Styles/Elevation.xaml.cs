/*
 * Code-behind for a XAML resource dictionary; construction loads its markup-defined resources.
 */
using Microsoft.Maui.Controls;

namespace Softphone.Mobile.Core.Resources.Styles;

public partial class Elevation : ResourceDictionary
{
	public Elevation()
	{
		// Without this call the XAML-declared resources are never added.
		InitializeComponent();
	}
}
