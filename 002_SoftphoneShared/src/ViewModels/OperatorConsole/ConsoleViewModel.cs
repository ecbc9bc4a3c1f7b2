/*
 * Runs the operator console for one phone system at a time. StartAsync must come first: it sets
 * the phone system id that every action and search needs, reads the allowed actions, loads the
 * saved layout, clears the board and starts the state coordinator. Each coordinator update goes
 * through OnUi to ApplyState, which updates tiles and queue cards in place and rebuilds Groups
 * only when the set of extensions changes. Layout edits change _layout, rebuild Groups and save.
 * Call actions share RunActionAsync, which reports refusals in ErrorMessage and refreshes the
 * board after a success, while a one-second timer keeps call durations moving until StopAsync.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Dispatching;
using DataModels.ApiModels.OperatorConsole;
using Softphone.Shared.Services.OperatorConsole;

namespace Softphone.Shared.ViewModels.OperatorConsole;

/// <summary>
/// The Operator Console: the extension tiles in the user's groups, the queues, the directory
/// search and the call actions (call, hang up, pick up, transfer, listen / whisper / barge) for one
/// phone system. The board follows the portal through <see cref="ConsoleStateCoordinator"/>; the
/// group arrangement is kept per phone system by <see cref="IConsolePanelLayoutStore"/>.
/// </summary>
public partial class ConsoleViewModel : BaseViewModel
{
    private readonly IConsoleApiClient _api;
    private readonly ConsoleStateCoordinator _coordinator;
    private readonly IConsolePanelLayoutStore _layoutStore;
    private readonly MonitorSessionCoordinator _monitor;
    private readonly IDispatcher? _dispatcher;
    /// <summary>
    /// One tile per extension id, reused across updates so the group views keep showing the same
    /// objects.
    /// </summary>
    private readonly Dictionary<Guid, ConsoleTileViewModel> _tiles = new();
    private ConsolePanelLayout _layout = ConsolePanelLayout.Default();
    /// <summary>
    /// Last accepted board state; RebuildGroups reconciles the layout against its extensions, and
    /// it is null until the first update after a start.
    /// </summary>
    private ConsoleStateResponse? _state;
    /// <summary>
    /// Null until StartAsync; search, dial, call actions and layout saving do nothing without it.
    /// </summary>
    private Guid? _phoneSystemId;
    private Timer? _clock;

    [ObservableProperty]
    private ConsolePhoneSystemInfo? _currentPhoneSystem;

    [ObservableProperty]
    private bool _isConnected;

    [ObservableProperty]
    private bool _isEditingGroups;

    [ObservableProperty]
    private bool _isEditingLayout;

    [ObservableProperty]
    private bool _isMonitoring;

    /// <summary>The reason the last action or load failed; null after one succeeds.</summary>
    [ObservableProperty]
    private string? _errorMessage;

    /// <summary>What the last action did.</summary>
    [ObservableProperty]
    private string? _statusMessage;

    [ObservableProperty]
    private bool _canOriginate;

    [ObservableProperty]
    private bool _canHangup;

    [ObservableProperty]
    private bool _canTransfer;

    [ObservableProperty]
    private bool _canPickup;

    [ObservableProperty]
    private bool _canListen;

    [ObservableProperty]
    private bool _canWhisper;

    [ObservableProperty]
    private bool _canBarge;

    public ConsoleViewModel(
        IConsoleApiClient api,
        ConsoleStateCoordinator coordinator,
        IConsolePanelLayoutStore layoutStore,
        MonitorSessionCoordinator monitor,
        ILogger<ConsoleViewModel>? logger = null)
        : base(logger)
    {
        _api = api;
        _coordinator = coordinator;
        _layoutStore = layoutStore;
        _monitor = monitor;
        Title = "Console";
        // OnUi later posts to the dispatcher of the thread that builds the view model.
        try
        {
            _dispatcher = Dispatcher.GetForCurrentThread();
        }
        catch (Exception)
        {
            // No UI thread (a host without a dispatcher): updates run where they arrive.
            _dispatcher = null;
        }

        // Board updates, connection changes and monitor changes all reach the view model's state
        // through OnUi.
        _coordinator.StateUpdated += (_, state) => OnUi(() => ApplyState(state));
        _coordinator.ConnectedChanged += (_, connected) => OnUi(() => IsConnected = connected);
        _monitor.SessionsChanged += (_, _) => OnUi(() => IsMonitoring = _monitor.Current is not null);
    }

    public ObservableCollection<ConsolePhoneSystemInfo> PhoneSystems { get; } = new();

    public ObservableCollection<ConsoleGroupViewModel> Groups { get; } = new();

    public ObservableCollection<ConsoleQueueViewModel> Queues { get; } = new();

    public ObservableCollection<ConsoleDirectoryEntry> DirectoryResults { get; } = new();

    /// <summary>
    /// Offers the phone systems and picks the one to open: the one open before if still offered,
    /// else the first. Null when there is none.
    /// </summary>
    public Task<ConsolePhoneSystemInfo?> ChoosePhoneSystemAsync(IReadOnlyList<ConsolePhoneSystemInfo> systems)
    {
        PhoneSystems.Clear();
        foreach (var system in systems)
        {
            PhoneSystems.Add(system);
        }
        // The open system is kept if still offered, else the first is taken; an empty list gives
        // null.
        var chosen = systems.FirstOrDefault(s => s.Id == CurrentPhoneSystem?.Id) ?? systems.FirstOrDefault();
        return Task.FromResult(chosen);
    }

    /// <summary>
    /// Opens the console for a phone system: what the operator may do, the saved layout, then
    /// the live board.
    /// </summary>
    public async Task StartAsync(Guid phoneSystemId)
    {
        _phoneSystemId = phoneSystemId;
        CurrentPhoneSystem = PhoneSystems.FirstOrDefault(p => p.Id == phoneSystemId)
            ?? new ConsolePhoneSystemInfo { Id = phoneSystemId };

        // An exception here leaves StartAsync before the layout or the board is touched.
        var context = await _api.GetContextAsync(phoneSystemId);
        // Allowed names are matched without regard to case against the enum names, so
        // "monitorlisten" enables CanListen.
        var allowed = context.AllowedActions.ToHashSet(StringComparer.OrdinalIgnoreCase);
        CanOriginate = allowed.Contains(nameof(ConsoleAction.Originate));
        CanHangup = allowed.Contains(nameof(ConsoleAction.Hangup));
        CanTransfer = allowed.Contains(nameof(ConsoleAction.Transfer));
        CanPickup = allowed.Contains(nameof(ConsoleAction.Pickup));
        CanListen = allowed.Contains(nameof(ConsoleAction.MonitorListen));
        CanWhisper = allowed.Contains(nameof(ConsoleAction.MonitorWhisper));
        CanBarge = allowed.Contains(nameof(ConsoleAction.MonitorBarge));
        if (!string.IsNullOrEmpty(context.PhoneSystemName))
        {
            Title = context.PhoneSystemName;
            CurrentPhoneSystem.Name = context.PhoneSystemName;
        }

        _layout = await _layoutStore.LoadAsync(phoneSystemId);
        // The board is emptied before the coordinator starts, so the first state after a start
        // finds no groups and builds them.
        _state = null;
        _tiles.Clear();
        Groups.Clear();
        Queues.Clear();
        DirectoryResults.Clear();
        ErrorMessage = null;

        await _coordinator.StartAsync(phoneSystemId);
        // ??= keeps one timer across restarts; its callback runs off the UI thread, and OnUi
        // marshals each tick.
        _clock ??= new Timer(_ => OnUi(TickTiles), null, TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(1));
    }

    public async Task StopAsync()
    {
        _clock?.Dispose();
        _clock = null;
        await _coordinator.StopAsync();
        IsConnected = false;
    }

    public async Task SwitchPhoneSystemAsync(ConsolePhoneSystemInfo phoneSystem)
    {
        // Choosing the system already open keeps the board as it is.
        if (phoneSystem.Id == _phoneSystemId)
        {
            return;
        }
        await StopAsync();
        await StartAsync(phoneSystem.Id);
    }

    /// <summary>
    /// Searches extensions and contacts; a blank query clears the results without asking.
    /// </summary>
    public async Task SearchDirectoryAsync(string query)
    {
        // A blank query, or no open system, clears the results without a request.
        if (string.IsNullOrWhiteSpace(query) || _phoneSystemId is not { } id)
        {
            DirectoryResults.Clear();
            return;
        }

        try
        {
            // Results are replaced only after a reply; a ConsoleApiException keeps the old results
            // and sets ErrorMessage, and other exceptions reach the caller.
            var response = await _api.SearchDirectoryAsync(id, query.Trim());
            DirectoryResults.Clear();
            foreach (var entry in response.Entries)
            {
                DirectoryResults.Add(entry);
            }
        }
        catch (ConsoleApiException ex)
        {
            ErrorMessage = ex.Message;
        }
    }

    /// <summary>Places a call from the operator's extension to the destination.</summary>
    public Task DialAsync(string destination)
    {
        if (string.IsNullOrWhiteSpace(destination) || _phoneSystemId is not { } id)
        {
            return Task.CompletedTask;
        }
        return RunActionAsync(() => _api.OriginateAsync(id, destination.Trim()));
    }

    public Task HangupAsync(ConsoleTileViewModel tile) =>
        RunCallActionAsync(tile, (id, call) => _api.HangupAsync(id, call));

    public Task PickupAsync(ConsoleTileViewModel tile) =>
        RunCallActionAsync(tile, (id, call) => _api.PickupAsync(id, call));

    public Task TransferAsync(ConsoleTileViewModel tile, string destination) =>
        RunCallActionAsync(tile, (id, call) => _api.TransferAsync(id, call, destination));

    /// <summary>
    /// Starts listening to (or whispering into, or barging) the tile's call; the portal then
    /// calls this softphone with the monitor leg.
    /// </summary>
    public Task MonitorAsync(ConsoleTileViewModel tile, ConsoleMonitorMode mode) =>
        RunCallActionAsync(tile, async (id, call) =>
        {
            // Each request gets a new idempotency key, and the monitor session is recorded only
            // when the portal accepts and returns a session id.
            var response = await _api.MonitorAsync(id, call, mode, ConsoleApiClient.NewIdempotencyKey());
            if (response.Success && response.MonitorSessionId is { } session)
            {
                _monitor.Begin(session, call, mode);
            }
            return response;
        });

    /// <summary>Switches the running monitor to another mode.</summary>
    public Task ChangeMonitorModeAsync(ConsoleTileViewModel tile, ConsoleMonitorMode mode) =>
        RunCallActionAsync(tile, async (id, call) =>
        {
            var response = await _api.MonitorAsync(id, call, mode, ConsoleApiClient.NewIdempotencyKey());
            if (response.Success && response.MonitorSessionId is { } session)
            {
                _monitor.ChangeMode(session, mode);
            }
            return response;
        });

    public async Task StopMonitoringAsync()
    {
        // IsMonitoring is cleared directly here as well as through SessionsChanged.
        await _monitor.StopAsync();
        IsMonitoring = false;
    }

    /// <summary>
    /// Moves an extension's tile into a group at a position (past the end = last).
    /// </summary>
    public Task MoveExtensionToAsync(Guid extensionId, string groupId, int index)
    {
        // An unknown target group leaves the layout unchanged.
        var target = _layout.Groups.FirstOrDefault(g => g.Id == groupId);
        if (target is null)
        {
            return Task.CompletedTask;
        }
        // The id is taken out of every group holding it. For example, moving A to index 2 of
        // [A,B,C] removes it at 0, lowers the index to 1 and gives [B,A,C], just before C.
        foreach (var group in _layout.Groups)
        {
            var at = group.ExtensionIds.IndexOf(extensionId);
            if (at < 0)
            {
                continue;
            }
            group.ExtensionIds.RemoveAt(at);
            // Within one group, taking the tile out shifts the later positions down by one.
            if (group == target && at < index)
            {
                index--;
            }
        }
        // A negative index inserts first, and one past the end appends.
        target.ExtensionIds.Insert(Math.Clamp(index, 0, target.ExtensionIds.Count), extensionId);
        return LayoutChangedAsync();
    }

    /// <summary>Moves a group up (-1) or down (+1) the board.</summary>
    public Task MoveGroupAsync(string groupId, int delta)
    {
        // With groups [X,Y,Z], moving Z by +1 gives to = 3, which is out of range, so nothing
        // changes.
        var from = _layout.Groups.FindIndex(g => g.Id == groupId);
        var to = from + delta;
        if (from < 0 || to < 0 || to >= _layout.Groups.Count)
        {
            return Task.CompletedTask;
        }
        (_layout.Groups[from], _layout.Groups[to]) = (_layout.Groups[to], _layout.Groups[from]);
        return LayoutChangedAsync();
    }

    public Task AddGroupAsync(string name)
    {
        _layout.Groups.Add(new ConsolePanelGroup { Name = name });
        return LayoutChangedAsync();
    }

    public Task RenameGroupAsync(string groupId, string name)
    {
        if (_layout.Groups.FirstOrDefault(g => g.Id == groupId) is not { } group)
        {
            return Task.CompletedTask;
        }
        group.Name = name;
        return LayoutChangedAsync();
    }

    /// <summary>Removes a group; its tiles go to the first group.</summary>
    public Task RemoveGroupAsync(string groupId)
    {
        // Every group with that id is removed; when a board state is held, RebuildGroups
        // reconciles the layout with it before the save.
        _layout.Groups.RemoveAll(g => g.Id == groupId);
        return LayoutChangedAsync();
    }

    partial void OnIsEditingGroupsChanged(bool value)
    {
        // Only existing tiles are set here; tiles created later take the mode when ApplyState
        // builds them.
        foreach (var tile in _tiles.Values)
        {
            tile.IsEditing = value;
        }
    }

    private Task RunCallActionAsync(ConsoleTileViewModel tile, Func<Guid, Guid, Task<CallControlResponse>> action)
    {
        // Without a call on the tile or an open system, the action is not sent and the message
        // says so.
        if (tile.SystemCallId is not { } call || _phoneSystemId is not { } id)
        {
            ErrorMessage = "That extension has no call.";
            return Task.CompletedTask;
        }
        return RunActionAsync(() => action(id, call));
    }

    /// <summary>
    /// Runs a call action; the portal's refusal reason (or the failure) goes to ErrorMessage, and
    /// a success refreshes the board at once.
    /// </summary>
    private async Task RunActionAsync(Func<Task<CallControlResponse>> action)
    {
        try
        {
            // Only ConsoleApiException is caught; any other exception reaches the caller.
            var response = await action();
            if (!response.Success)
            {
                // A refusal leaves StatusMessage as it was.
                ErrorMessage = response.Message ?? "The portal could not do that.";
                _logger?.LogInformation("Console action refused: {Code} {Message}", response.ErrorCode, response.Message);
                return;
            }
            ErrorMessage = null;
            StatusMessage = response.Message;
            // The refresh makes the board show the action's effect without waiting for the next
            // pushed update.
            await _coordinator.RefreshAsync();
        }
        catch (ConsoleApiException ex)
        {
            ErrorMessage = ex.Message;
            _logger?.LogWarning(ex, "Console action failed ({Error})", ex.Error);
        }
    }

    private void ApplyState(ConsoleStateResponse state)
    {
        // A state for another phone system, such as one still arriving after a switch, is dropped;
        // a state whose id is Guid.Empty is accepted.
        if (state.PhoneSystemId != Guid.Empty && state.PhoneSystemId != _phoneSystemId)
        {
            return;
        }
        _state = state;

        var present = new HashSet<Guid>();
        // Starts true when no groups are shown, so the first state after a start always builds
        // them.
        var membershipChanged = Groups.Count == 0;
        foreach (var extension in state.Extensions)
        {
            present.Add(extension.Id);
            if (_tiles.TryGetValue(extension.Id, out var tile))
            {
                tile.Update(extension);
            }
            else
            {
                _tiles[extension.Id] = new ConsoleTileViewModel(extension) { IsEditing = IsEditingGroups };
                membershipChanged = true;
            }
        }
        // The keys are copied first because the dictionary cannot be changed while it is walked.
        foreach (var gone in _tiles.Keys.Where(k => !present.Contains(k)).ToList())
        {
            _tiles.Remove(gone);
            membershipChanged = true;
        }
        // When only tile contents change, tiles update in place and Groups stays untouched.
        if (membershipChanged)
        {
            RebuildGroups();
        }

        foreach (var queue in state.Queues)
        {
            // Queue cards are matched by id: known ones update, new ones are added at the end, and
            // ones missing from the state are removed below.
            if (Queues.FirstOrDefault(q => q.Id == queue.Id) is { } existing)
            {
                existing.Update(queue);
            }
            else
            {
                Queues.Add(new ConsoleQueueViewModel(queue));
            }
        }
        foreach (var gone in Queues.Where(q => state.Queues.All(s => s.Id != q.Id)).ToList())
        {
            Queues.Remove(gone);
        }
    }

    private void RebuildGroups()
    {
        if (_state is not null)
        {
            // The reconciled layout replaces _layout, so later saves store it.
            _layout = _layout.Reconcile(_state.Extensions);
        }
        Groups.Clear();
        foreach (var group in _layout.Groups)
        {
            // Layout ids without a tile on the current board are skipped.
            Groups.Add(new ConsoleGroupViewModel(
                group.Id,
                group.Name,
                group.ExtensionIds.Where(_tiles.ContainsKey).Select(id => _tiles[id])));
        }
    }

    private async Task LayoutChangedAsync()
    {
        RebuildGroups();
        if (_phoneSystemId is { } id)
        {
            await _layoutStore.SaveAsync(id, _layout);
        }
    }

    private void TickTiles()
    {
        var now = DateTime.UtcNow;
        try
        {
            // Only tiles with a call tick; the others got their Duration from their last Update.
            foreach (var tile in _tiles.Values.Where(t => t.HasCall))
            {
                tile.Tick(now);
            }
        }
        catch (InvalidOperationException)
        {
            // The board changed under the walk (no UI thread to serialise on); the next tick catches up.
        }
    }

    private void OnUi(Action action)
    {
        // Without a dispatcher, or already on its thread, the action runs inline.
        if (_dispatcher is { IsDispatchRequired: true })
        {
            _dispatcher.Dispatch(action);
        }
        else
        {
            action();
        }
    }
}
