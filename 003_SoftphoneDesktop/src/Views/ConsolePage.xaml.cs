/*
 * Code-behind for an operator console view. It sizes the tile grid to the available width and
 * starts or stops the console view model when the shell activates or deactivates it. It also turns
 * user actions into view-model calls: choosing a phone system, directory search, group editing,
 * tile dragging and adding groups. Start and stop share a one-permit semaphore and a started flag,
 * so overlapping activations run one at a time and a start is not repeated until a stop clears the
 * flag. The handlers are async void, so each catches and logs its own failures. Menus and prompts
 * need the hosting Page, which is found by walking up the parent chain.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Controls.Shapes;
using DataModels.ApiModels.OperatorConsole;
using Softphone.Shared.Services.OperatorConsole;
using Softphone.Shared.ViewModels.OperatorConsole;

namespace Softphone.Desktop.Views;

/// <summary>
/// The Operator Console: extension tiles arranged in groups.
/// </summary>
public partial class ConsolePage : ContentView
{
    /// <summary>
    /// Also set as the BindingContext, so bindings and the handlers here act on the same view
    /// model.
    /// </summary>
    private readonly ConsoleViewModel _viewModel;
    /// <summary>
    /// Every log call is null-conditional, so without a logger the caught failures pass silently.
    /// </summary>
    private readonly ILogger<ConsolePage>? _logger;
    /// <summary>
    /// Set only after StartAsync completes and cleared in OnDeactivated. It is read and written
    /// only while _lifecycle is held.
    /// </summary>
    private bool _started;
    /// <summary>
    /// One permit, so OnActivated and OnDeactivated never interleave across their awaits. Each
    /// releases it in its finally block.
    /// </summary>
    private readonly SemaphoreSlim _lifecycle = new(1, 1);

    // The span keeps tiles near this width.
    private const double TargetTileWidth = 190;
    /// <summary>
    /// Replaced on every text change. Cancelling the previous source abandons that change's pending
    /// search.
    /// </summary>
    private CancellationTokenSource? _searchDebounce;


    public ConsolePage(ConsoleViewModel viewModel, ILogger<ConsolePage>? logger = null)
    {
        InitializeComponent();
        _viewModel = viewModel;
        _logger = logger;
        BindingContext = viewModel;
    }

    private void ApplyResponsiveSpan()
    {
        // Before the view is measured, Width is not positive, so the span calculation is deferred
        // to the first SizeChanged with a usable width.
        var width = Width - 32;
        if (width <= 0)
        {
            SizeChanged += OnFirstMeasure;
            return;
        }
        // For example, Width 1000 gives 968 / 190 ≈ 5.09, which floors to 5 columns. Width 150
        // gives 118 / 190, which floors to 0 and is clamped to 1. Very wide views stop at 10.
        int span = Math.Clamp((int)Math.Floor(width / TargetTileWidth), 1, 10);
        if (TileLayout.Span == span)
        {
            return;
        }
        TileLayout.Span = span;
    }

    /// <summary>
    /// Stays subscribed until a positive width arrives, then unsubscribes before recomputing, so
    /// later resizes do not come through here.
    /// </summary>
    private void OnFirstMeasure(object? sender, EventArgs e)
    {
        if (Width <= 0)
        {
            return;
        }
        SizeChanged -= OnFirstMeasure;
        ApplyResponsiveSpan();
    }


    /// <summary>
    /// Called by the shell when the operator opens the console; resolves the
    /// phone system, then starts the console once.
    /// </summary>
    public async void OnActivated()
    {
        // Runs before the lock is taken, so the span is recomputed on every activation, even when
        // the console is already started.
        ApplyResponsiveSpan();
        await _lifecycle.WaitAsync();
        try
        {
            if (_started)
            {
                return;
            }
            // If there is no API client or no system is chosen, _started stays false and the next
            // activation tries again.
            var phoneSystem = await ResolvePhoneSystemAsync();
            if (phoneSystem is null)
            {
                return;
            }
            await _viewModel.StartAsync(phoneSystem.Id);
            // Not reached if StartAsync throws; the catch logs the failure and a later activation
            // retries.
            _started = true;
        }
        catch (Exception ex)
        {
            _logger?.LogWarning(ex, "The Operator Console could not be opened.");
        }
        finally
        {
            _lifecycle.Release();
        }
    }


    /// <summary>
    /// Called by the shell when the operator switches away; the console
    /// stops.
    /// </summary>
    public async void OnDeactivated()
    {
        await _lifecycle.WaitAsync();
        try
        {
            if (_started)
            {
                // Cleared before awaiting StopAsync. If stopping throws, the console is still
                // treated as stopped, and the exception is logged.
                _started = false;
                await _viewModel.StopAsync();
            }
        }
        catch (Exception ex)
        {
            _logger?.LogWarning(ex, "The Operator Console could not be stopped.");
        }
        finally
        {
            _lifecycle.Release();
        }
    }

    /// <summary>
    /// Fetches the available phone systems and lets the view model choose
    /// the one to connect to.
    /// </summary>
    private async Task<ConsolePhoneSystemInfo?> ResolvePhoneSystemAsync()
    {
        // Resolved through the handler's MauiContext. Before the view has a handler this yields
        // null and nothing starts.
        var api = Handler?.MauiContext?.Services.GetService<IConsoleApiClient>();
        if (api is null)
        {
            return null;
        }
        var systems = await api.GetPhoneSystemsAsync();
        // The view model picks from the fetched list and may return null.
        return await _viewModel.ChoosePhoneSystemAsync(systems);
    }

    private async void OnChoosePhoneSystemClicked(object? sender, EventArgs e)
    {
        // The menu is shown only with a hosting page and at least two systems to pick between.
        if (GetPage() is not { } page || _viewModel.PhoneSystems.Count < 2)
        {
            return;
        }
        string[] options = _viewModel.PhoneSystems
            .Select(p => p.Name)
            .ToArray();
        string? choice = await page.DisplayActionSheet(
            "Phone system", "Cancel", null, options);
        // A dismissed sheet can yield null, and pressing Cancel yields the cancel text; both leave
        // the selection unchanged.
        if (string.IsNullOrEmpty(choice) || choice == "Cancel")
        {
            return;
        }
        // Matched by name, so if two systems share a name the first one is used.
        var chosen = _viewModel.PhoneSystems.FirstOrDefault(p => p.Name == choice);
        if (chosen is null)
        {
            return;
        }
        try
        {
            await _viewModel.SwitchPhoneSystemAsync(chosen);
        }
        catch (Exception ex)
        {
            _logger?.LogWarning(ex, "Switching phone system failed.");
        }
    }

    private async void OnStopMonitoringClicked(object? sender, EventArgs e)
    {
        try
        {
            await _viewModel.StopMonitoringAsync();
        }
        catch (Exception ex)
        {
            _logger?.LogWarning(ex, "Could not stop monitoring.");
        }
    }

    private async void OnDirectorySearchChanged(
        object? sender, TextChangedEventArgs e)
    {
        // The previous wait is cancelled before its source is disposed; its Task.Delay then throws
        // OperationCanceledException.
        _searchDebounce?.Cancel();
        _searchDebounce?.Dispose();
        _searchDebounce = new CancellationTokenSource();
        var cancellation = _searchDebounce.Token;

        try
        {
            // Typing "abc" quickly cancels the delays for "a" and "ab", so only "abc" is searched,
            // after 250 ms without further changes.
            await Task.Delay(250, cancellation);
            // A null new text is searched as an empty string.
            await _viewModel.SearchDirectoryAsync(e.NewTextValue ?? string.Empty);
        }
        catch (OperationCanceledException)
        {
            // The search text changed before the debounce completed.
        }
        catch (Exception ex)
        {
            _logger?.LogWarning(ex, "Directory search failed.");
        }
    }

    private void OnEditGroupsClicked(object? sender, EventArgs e)
    {
        // The flag and the button label are flipped together, so the label always names the next
        // action.
        _viewModel.IsEditingGroups = !_viewModel.IsEditingGroups;
        EditGroupsLabel.Text = _viewModel.IsEditingGroups
            ? "Done Editing"
            : "Edit layout";
    }

    private async void OnMoveGroupUpClicked(object? sender, EventArgs e)
    {
        // Shares MoveGroupAsync with the down handler, differing only in the sign of the offset.
        await MoveGroupAsync(sender, -1);
    }

    private async void OnMoveGroupDownClicked(object? sender, EventArgs e)
    {
        await MoveGroupAsync(sender, 1);
    }

    private void OnTileDragStarting(object? sender, DragStartingEventArgs e)
    {
        // No drag can begin while IsEditingLayout is set.
        if (_viewModel.IsEditingLayout)
        {
            e.Cancel = true;
            return;
        }

        if ((sender as BindableObject)?.BindingContext
            is ConsoleTileViewModel tile)
        {
            // The payload is the tile's Id as text, which ReadDraggedExtensionAsync parses back
            // with Guid.TryParse.
            e.Data.Text = tile.Id.ToString();
        }
    }

    private void OnGroupDragOver(object? sender, DragEventArgs e)
    {
        if (_viewModel.IsEditingLayout)
        {
            // Refuses drops while IsEditingLayout is set, matching the cancelled drag start.
            e.AcceptedOperation = Microsoft.Maui.Controls.DataPackageOperation.None;
            return;
        }

        e.AcceptedOperation =
            Microsoft.Maui.Controls.DataPackageOperation.Copy;

        var target = (sender as BindableObject)?.BindingContext
            as ConsoleGroupViewModel;
        // Only the group under the pointer is highlighted and all others are cleared. If the
        // sender has no group context, none stay highlighted.
        foreach (var group in _viewModel.Groups)
        {
            group.IsDropTarget = group == target;
        }
    }

    private void OnGroupDragLeave(object? sender, DragEventArgs e)
    {
        // Clears only the group being left; ClearDropTargets resets all of them.
        if ((sender as BindableObject)?.BindingContext
            is ConsoleGroupViewModel group)
        {
            group.IsDropTarget = false;
        }
    }

    private void ClearDropTargets()
    {
        foreach (var group in _viewModel.Groups)
        {
            group.IsDropTarget = false;
        }
    }

    /// <summary>
    /// Moves a tile to a group chosen from a menu, as an alternative to
    /// dragging it.
    /// </summary>
    private async Task MoveTileToGroupAsync(ConsoleTileViewModel tile)
    {
        if (GetPage() is not { } page)
        {
            return;
        }
        // Null when no group contains the tile. Any chosen group then counts as a move.
        var current = _viewModel.Groups
            .FirstOrDefault(g => g.Contains(tile));
        string[] options = _viewModel.Groups
            .Select(g => g.Name)
            .ToArray();
        // With fewer than two groups there is no other group to move to.
        if (options.Length < 2)
        {
            return;
        }
        string? choice = await page.DisplayActionSheet(
            "Move " + tile.DisplayName, "Cancel", null, options);
        if (string.IsNullOrEmpty(choice) || choice == "Cancel")
        {
            return;
        }
        var destination = _viewModel.Groups
            .FirstOrDefault(g => g.Name == choice);
        // Duplicate group names resolve to the first match. Choosing the tile's own group does
        // nothing.
        if (destination is null || destination == current)
        {
            return;
        }
        // The destination's current Count is passed as the position, so a group holding 3 tiles
        // receives 3.
        await _viewModel.MoveExtensionToAsync(
            tile.Id, destination.Id, destination.Count);
    }

    /// <summary>
    /// Reads the tile being dragged. An unparseable payload returns null
    /// instead of throwing out of the async handler.
    /// </summary>
    private static async Task<Guid?> ReadDraggedExtensionAsync(DropEventArgs e)
    {
        // A null or non-Guid payload makes TryParse fail and yields null.
        return Guid.TryParse(await e.Data.GetTextAsync(), out var id)
            ? id
            : null;
    }

    private async void OnAddGroupClicked(object? sender, EventArgs e)
    {
        if (GetPage() is not { } page)
        {
            return;
        }
        string? name = await page.DisplayPromptAsync(
            "Add a group", "Name:", "OK", "Cancel");
        // A cancelled prompt (null) or an all-whitespace name adds nothing. Otherwise the name is
        // trimmed before it is added.
        if (!string.IsNullOrWhiteSpace(name))
        {
            try
            {
                await _viewModel.AddGroupAsync(name.Trim());
            }
            catch (Exception ex)
            {
                _logger?.LogWarning(ex, "Adding a group failed.");
            }
        }
    }

    /// <summary>
    /// The page this view is displayed in.
    /// </summary>
    private Page? GetPage()
    {
        // Returns the nearest Page ancestor, or null if the view is not attached under a page.
        Element? element = this;
        while (element is not null)
        {
            if (element is Page page)
            {
                return page;
            }
            element = element.Parent;
        }
        return null;
    }
}
