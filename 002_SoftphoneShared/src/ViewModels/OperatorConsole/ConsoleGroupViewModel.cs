using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Softphone.Shared.ViewModels.OperatorConsole;

/// <summary>
/// A named group of tiles on the board, in the user's order.
/// </summary>
public class ConsoleGroupViewModel : ObservableCollection<ConsoleTileViewModel>
{
    private string _name;
    private bool _isDropTarget;

    public ConsoleGroupViewModel(string id, string name, IEnumerable<ConsoleTileViewModel> tiles)
        : base(tiles)
    {
        Id = id;
        _name = name;
    }

    public string Id { get; }

    public string Name
    {
        get => _name;
        set
        {
            if (_name == value)
            {
                return;
            }
            _name = value;
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(Name)));
        }
    }

    /// <summary>True while a dragged tile hovers over the group.</summary>
    public bool IsDropTarget
    {
        get => _isDropTarget;
        set
        {
            if (_isDropTarget == value)
            {
                return;
            }
            _isDropTarget = value;
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsDropTarget)));
        }
    }
}
