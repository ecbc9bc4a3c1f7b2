using System.Windows.Input;

namespace Softphone.Mobile.Core.Controls;

/// <summary>
/// Search bar of a list page. <see cref="Text"/> binds two-way by default;
/// <see cref="SearchCommand"/> runs with the text when search is pressed, and
/// <see cref="SearchButtonPressed"/> is raised then too.
/// </summary>
public class SearchField : ContentView
{
    public static readonly BindableProperty TextProperty =
        BindableProperty.Create(nameof(Text), typeof(string), typeof(SearchField), defaultBindingMode: BindingMode.TwoWay);

    public static readonly BindableProperty PlaceholderProperty =
        BindableProperty.Create(nameof(Placeholder), typeof(string), typeof(SearchField),
            propertyChanged: static (b, _, v) => ((SearchField)b)._searchBar.Placeholder = (string?)v);

    public static readonly BindableProperty SearchCommandProperty =
        BindableProperty.Create(nameof(SearchCommand), typeof(ICommand), typeof(SearchField),
            propertyChanged: static (b, _, v) => ((SearchField)b)._searchBar.SearchCommand = (ICommand?)v);

    public string? Text { get => (string?)GetValue(TextProperty); set => SetValue(TextProperty, value); }
    public string? Placeholder { get => (string?)GetValue(PlaceholderProperty); set => SetValue(PlaceholderProperty, value); }
    public ICommand? SearchCommand { get => (ICommand?)GetValue(SearchCommandProperty); set => SetValue(SearchCommandProperty, value); }

    public event EventHandler? SearchButtonPressed;

    /// <summary>
    /// True while the search bar has the keyboard focus.
    /// </summary>
    public bool IsSearchFocused => _searchBar.IsFocused;

    private readonly SearchBar _searchBar = new();

    public SearchField()
    {
        _searchBar.SetBinding(SearchBar.TextProperty, new Binding(nameof(Text), BindingMode.TwoWay, source: this));
        // The command gets the typed text as its parameter.
        _searchBar.SetBinding(SearchBar.SearchCommandParameterProperty, new Binding(nameof(Text), source: this));
        _searchBar.SearchButtonPressed += (_, e) => SearchButtonPressed?.Invoke(this, e);
        Content = _searchBar;
    }

    /// <summary>
    /// Takes the focus away from the search bar, which closes the keyboard.
    /// </summary>
    public void DismissKeyboard() => _searchBar.Unfocus();
}
