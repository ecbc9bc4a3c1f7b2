/*
 * Handles clicks and drops on the operator console's tiles and group headers. A tile click builds
 * an action sheet from the view model's permission flags and the tile's call state, and
 * PerformAsync maps the chosen label to a view-model call operation. While groups are being
 * edited, a tile click takes the group-move path instead. Dropping a dragged extension onto a tile
 * moves it into that tile's group, and a group header offers rename and delete. Each handler
 * returns early when the sender's binding context is not the expected view model.
 */
using Microsoft.Maui.Controls;
using DataModels.ApiModels.OperatorConsole;
using Softphone.Shared.ViewModels.OperatorConsole;

namespace Softphone.Desktop.Views;

public partial class ConsolePage : ContentView
{
    private async void OnTileClicked(object? sender, EventArgs e)
    {
        // The clicked element's binding context identifies the tile, so any other sender is
        // ignored.
        if ((sender as BindableObject)?.BindingContext is not ConsoleTileViewModel tile)
            return;

        // While groups are being edited, a click moves the tile to a group
        // instead of offering call actions.
        if (_viewModel.IsEditingGroups)
        {
            await MoveTileToGroupAsync(tile);
            return;
        }

        var actions = new List<string>();
        if (tile.HasCall)
        {
            if (_viewModel.CanHangup) actions.Add("Hang up");
            if (_viewModel.CanTransfer) actions.Add("Transfer…");
            if (_viewModel.CanPickup) actions.Add("Pick up");
            if (_viewModel.CanListen) actions.Add("Listen");
            // Whisper and barge need both the console permission and the tile's own support, while
            // listen needs only the permission.
            if (_viewModel.CanWhisper && tile.SupportsWhisperOrBarge) actions.Add("Whisper");
            if (_viewModel.CanBarge && tile.SupportsWhisperOrBarge) actions.Add("Barge");
        }
        else if (_viewModel.CanOriginate)
        {
            // Idle tile → offer to call the extension.
            actions.Add("Call");
        }

        // No sheet is shown when nothing is offered, such as an idle tile without originate
        // permission, or when no page is available to host it.
        if (actions.Count == 0 || GetPage() is not { } page)
            return;

        // Cancelling returns "Cancel", or null if dismissed, and neither matches a case in
        // PerformAsync, so nothing happens.
        var choice = await page.DisplayActionSheet($"{tile.ExtensionNumber} · {tile.DisplayName}", "Cancel", null, actions.ToArray());
        await PerformAsync(page, tile, choice);
    }

    // The action chosen from the tile action sheet.
    private async Task PerformAsync(Page page, ConsoleTileViewModel tile, string? choice)
    {
        // These labels must match the strings added in OnTileClicked exactly, including the
        // ellipsis in "Transfer…", or the choice is silently dropped.
        switch (choice)
        {
            case "Call":
                await _viewModel.DialAsync(tile.ExtensionNumber.ToString());
                break;
            case "Hang up":
                await _viewModel.HangupAsync(tile);
                break;
            case "Pick up":
                await _viewModel.PickupAsync(tile);
                break;
            case "Transfer…":
                var target = await page.DisplayPromptAsync(
                    "Transfer",
                    "Transfer this call to:",
                    accept: "Transfer",
                    keyboard: Microsoft.Maui.Keyboard.Telephone);
                // A cancelled or blank prompt skips the transfer, and surrounding spaces are
                // trimmed from the target.
                if (!string.IsNullOrWhiteSpace(target))
                    await _viewModel.TransferAsync(tile, target.Trim());
                break;
            case "Listen":
            case "Whisper":
            case "Barge":
                // "Listen" reaches the default arm.
                var mode = choice switch
                {
                    "Whisper" => ConsoleMonitorMode.Whisper,
                    "Barge" => ConsoleMonitorMode.Barge,
                    _ => ConsoleMonitorMode.Listen
                };
                // While already monitoring, only the mode is changed.
                if (_viewModel.IsMonitoring)
                    await _viewModel.ChangeMonitorModeAsync(tile, mode);
                else
                    await _viewModel.MonitorAsync(tile, mode);
                break;
        }
    }

    private async void OnGroupDropMove(object? sender, DropEventArgs e)
    {
        var target = (sender as BindableObject)?.BindingContext as ConsoleTileViewModel;
        if (target is null)
            return;

        var draggedId = await ReadDraggedExtensionAsync(e);
        // Nothing is moved when no dragged extension can be read or a tile is dropped onto itself.
        if (draggedId is null || draggedId == target.Id)
            return;

        var group = _viewModel.Groups.FirstOrDefault(g => g.Contains(target));
        if (group is null)
            return;

        // The extension is placed in the target's group at the target's current position; for
        // example, dropping onto the third tile passes index 2.
        await _viewModel.MoveExtensionToAsync(draggedId.Value, group.Id, group.IndexOf(target));
    }

    private async void OnGroupHeaderActionsClicked(object? sender, EventArgs e)
    {
        if ((sender as BindableObject)?.BindingContext is not ConsoleGroupViewModel group
            || GetPage() is not { } page)
            return;

        var choice = await page.DisplayActionSheet(
            group.Name, "Cancel", null, "Rename…", "Delete group");

        switch (choice)
        {
            case "Rename…":
                // The `is { } name` pattern rejects the null from a cancelled prompt, and blank
                // names are also rejected before trimming.
                if (await page.DisplayPromptAsync("Rename group", "New name:", "OK", "Cancel", initialValue: group.Name) is { } name
                    && !string.IsNullOrWhiteSpace(name))
                    await _viewModel.RenameGroupAsync(group.Id, name.Trim());
                break;

            case "Delete group":
                await _viewModel.RemoveGroupAsync(group.Id);
                break;
        }
    }
}
