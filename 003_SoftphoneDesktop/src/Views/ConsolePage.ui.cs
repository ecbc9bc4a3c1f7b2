/*
 * Declares the page's named visual elements as fields, so the other partial parts of ConsolePage
 * can reach them by name. Each field stays null until it is assigned.
 */
namespace Softphone.Desktop.Views;

public partial class ConsolePage : Microsoft.Maui.Controls.ContentView
{
	global::Microsoft.Maui.Controls.Border StatusBorder;
	global::Microsoft.Maui.Controls.Label StatusLabel;
	/// <summary>
	/// The dial handler empties this box after dialing a directory entry.
	/// </summary>
	global::Microsoft.Maui.Controls.Entry DirectorySearch;
	global::Microsoft.Maui.Controls.Border ErrorBorder;
	global::Microsoft.Maui.Controls.Border ActionBorder;
	global::Microsoft.Maui.Controls.Grid DirectoryInlineRow;
	global::Microsoft.Maui.Controls.Border DirectoryInlineBorder;
	global::Microsoft.Maui.Controls.CollectionView DirectoryInlineCollection;
	global::Microsoft.Maui.Controls.Label EmptyStateLabel;
	global::Microsoft.Maui.Controls.StackLayout GroupsLayout;
}
