/*
 * Routes three console actions to the page's view model: dialing a directory search result, moving
 * a group by an offset, and dropping a dragged extension onto a group. Each handler takes its item
 * from the sender's binding context and does nothing if that item is not of the expected type.
 */
namespace Softphone.Desktop.Views;
using System;
using System.Threading.Tasks;
using DataModels.ApiModels.OperatorConsole;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Storage;
using Softphone.Shared.ViewModels.OperatorConsole;
using DropEventArgs = Microsoft.Maui.Controls.DropEventArgs;
using Rectangle = Microsoft.Maui.Graphics.Rect;

/// <summary>
/// Operator Console surface - tile/group layout with live state.
/// </summary>
public partial class ConsolePage : ContentView
{
    async void OnDialClicked(object sender, EventArgs e)
    {
        // Directory search results carry a Destination to dial directly.
        if ((sender as BindableObject)?.BindingContext is ConsoleDirectoryEntry entry)
        {
            this.DirectorySearch.Text = string.Empty;    // reset after a directory dial
            // The view model's search gets the same empty text, and this finishes before the dial
            // starts.
            await this._viewModel.SearchDirectoryAsync(string.Empty);
            await this._viewModel.DialAsync(entry.Destination);
        }
    }

    /// <summary>
    /// The group is passed by its Id, and the signed offset is passed on unchanged.
    /// </summary>
    async Task MoveGroupAsync(object sender, int delta)
    {
        if ((sender as BindableObject)?.BindingContext is ConsoleGroupViewModel group)
        {
            await this._viewModel.MoveGroupAsync(group.Id, delta);
        }
    }

    async void OnGroupDrop(object sender, DropEventArgs e)
    {
        if ((sender as BindableObject)?.BindingContext is ConsoleGroupViewModel group)
        {
            // Drop highlights are cleared before the dragged data is read, so they go away even
            // when no extension id comes back.
            this.ClearDropTargets();
            Guid? extensionId = await ReadDraggedExtensionAsync(e);
            if (extensionId.HasValue)
            {
                // The group's Count is the target position, so a group with Count 3 gets position
                // 3. A drop without an extension id moves nothing.
                await this._viewModel.MoveExtensionToAsync(extensionId.Value, group.Id, group.Count);
            }
        }
    }
}
