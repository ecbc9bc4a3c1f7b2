/*
 * Turns a portal ConsoleQueueState into a queue card: Update recomputes the labels and rebuilds
 * the waiting-caller list from each new state, and the card collapses itself once no caller is
 * left.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DataModels.ApiModels.OperatorConsole;

namespace Softphone.Shared.ViewModels.OperatorConsole;

/// <summary>
/// A queue card: how many wait, the longest wait, and (expanded) the callers in order.
/// </summary>
public partial class ConsoleQueueViewModel : ObservableObject
{
    [ObservableProperty]
    private string _name = string.Empty;

    [ObservableProperty]
    private string _depthLabel = string.Empty;

    [ObservableProperty]
    private string _longestWaitLabel = string.Empty;

    [ObservableProperty]
    private bool _hasWaitingCallers;

    [ObservableProperty]
    private bool _isExpanded;

    public ConsoleQueueViewModel(ConsoleQueueState state)
    {
        Id = state.Id;
        Update(state);
    }

    public Guid Id { get; }

    public ObservableCollection<ConsoleWaitingCallerViewModel> WaitingCallers { get; } = new();

    [RelayCommand]
    private void ToggleExpanded() => IsExpanded = !IsExpanded;

    public void Update(ConsoleQueueState state)
    {
        Name = state.Name;
        // The larger of the reported count and the listed callers is used: a WaitingCount of 3
        // with two callers listed shows "3 waiting".
        var count = Math.Max(state.WaitingCount, state.WaitingCallers.Count);
        DepthLabel = count switch
        {
            0 => "No callers",
            1 => "1 waiting",
            _ => $"{count} waiting"
        };
        HasWaitingCallers = count > 0;
        LongestWaitLabel = ConsoleWaitingCallerViewModel.FormatWait(state.LongestWaitSeconds);

        // The list is rebuilt on every update, sorted by Position, rather than merged.
        WaitingCallers.Clear();
        foreach (var caller in state.WaitingCallers.OrderBy(c => c.Position))
        {
            WaitingCallers.Add(new ConsoleWaitingCallerViewModel(caller));
        }
        // Nothing left to show: the card folds back.
        if (!HasWaitingCallers)
        {
            IsExpanded = false;
        }
    }
}

/// <summary>One caller waiting in a queue.</summary>
public class ConsoleWaitingCallerViewModel
{
    public ConsoleWaitingCallerViewModel(ConsoleWaitingCaller caller)
    {
        SystemCallId = caller.SystemCallId;
        // Position 2 shows as "2.".
        PositionLabel = $"{caller.Position}.";
        var hasName = !string.IsNullOrWhiteSpace(caller.CallerName);
        DisplayName = hasName ? caller.CallerName! : caller.CallerNumber ?? "Unknown caller";
        // The number goes under the name; with no name it is already the main line.
        Detail = hasName ? caller.CallerNumber : null;
        WaitLabel = FormatWait(caller.WaitSeconds);
    }

    public Guid SystemCallId { get; }
    public string PositionLabel { get; }
    public string DisplayName { get; }
    public string? Detail { get; }
    public string WaitLabel { get; }

    internal static string FormatWait(int seconds)
    {
        // Negative seconds count as zero; 65 gives "1:05" and 3725 gives "1:02:05".
        var wait = TimeSpan.FromSeconds(Math.Max(0, seconds));
        return wait.TotalHours >= 1 ? wait.ToString(@"h\:mm\:ss") : wait.ToString(@"m\:ss");
    }
}
