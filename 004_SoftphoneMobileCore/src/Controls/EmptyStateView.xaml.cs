using System.Windows.Input;
using Softphone.Mobile.Core.Resources;

namespace Softphone.Mobile.Core.Controls;

/// <summary>
/// Vertically centered illustration + title + description + optional action button.
///
/// <para>The Icon property accepts either a fully-built <see cref="ImageSource" />
/// (when the caller has one) OR a <c>IconKeyword</c> string like
/// "calendar.outline". The keyword is resolved to an embedded SVG via
/// <see cref="Icons.ToImageSource(string)"/> and the result is stored in
/// <see cref="ResolvedIconSource" />, which the template binds to.</para>
/// </summary>
public partial class EmptyStateView : ContentView
{
    public EmptyStateView()
    {
        InitializeComponent();
    }

    // --- Bindable properties ---

    /// <summary>The caller's input. Can be an <see cref="ImageSource" /> already, or
    /// an icon keyword string that's resolved to an SVG.</summary>
    public static readonly BindableProperty IconSourceProperty =
        BindableProperty.Create(
            nameof(IconSource),
            typeof(object),
            typeof(EmptyStateView),
            default(object),
            propertyChanged: static (b, _, value) =>
            {
                var ev = (EmptyStateView)b;
                // An ImageSource passes through unchanged, and a non-empty string is resolved as a
                // keyword. Null, an empty string or any other type yields null, which hides the
                // image.
                ev.ResolvedIconSource = value switch
                {
                    ImageSource source => source,
                    string kw when !string.IsNullOrEmpty(kw) => Icons.ToImageSource(kw),
                    _ => null,
                };
                // IsIconVisible is computed and has no change notification of its own, so template
                // bindings refresh only because of this call. It must come after
                // ResolvedIconSource is assigned so the getter reads the new value.
                ev.OnPropertyChanged(nameof(IsIconVisible));
            });

    /// <summary>The template binds to this rather than IconSource, so
    /// the SVG resolution above is performed exactly once per change.</summary>
    public static readonly BindableProperty ResolvedIconSourceProperty =
        BindableProperty.Create(nameof(ResolvedIconSource), typeof(ImageSource), typeof(EmptyStateView));

    /// <summary>
    /// The computed visibility flags have no notification of their own, so each text property's
    /// callback raises its matching flag.
    /// </summary>
    public static readonly BindableProperty TitleProperty =
        BindableProperty.Create(nameof(Title), typeof(string), typeof(EmptyStateView),
            propertyChanged: static (b, _, _) => ((EmptyStateView)b).OnPropertyChanged(nameof(IsTitleVisible)));

    public static readonly BindableProperty DescriptionProperty =
        BindableProperty.Create(nameof(Description), typeof(string), typeof(EmptyStateView),
            propertyChanged: static (b, _, _) => ((EmptyStateView)b).OnPropertyChanged(nameof(IsDescriptionVisible)));

    public static readonly BindableProperty ActionTextProperty =
        BindableProperty.Create(nameof(ActionText), typeof(string), typeof(EmptyStateView),
            propertyChanged: static (b, _, _) => ((EmptyStateView)b).OnPropertyChanged(nameof(IsActionVisible)));

    /// <summary>
    /// Has no change callback because button visibility depends only on ActionText. A command
    /// without text stays hidden.
    /// </summary>
    public static readonly BindableProperty ActionCommandProperty =
        BindableProperty.Create(nameof(ActionCommand), typeof(ICommand), typeof(EmptyStateView));

    // --- CLR accessors ---

    public object IconSource        { get => GetValue(IconSourceProperty);        set => SetValue(IconSourceProperty, value); }
    public ImageSource ResolvedIconSource { get => (ImageSource)GetValue(ResolvedIconSourceProperty); set => SetValue(ResolvedIconSourceProperty, value); }
    public string Title             { get => (string)GetValue(TitleProperty);     set => SetValue(TitleProperty, value); }
    public string Description       { get => (string)GetValue(DescriptionProperty); set => SetValue(DescriptionProperty, value); }
    public string ActionText        { get => (string)GetValue(ActionTextProperty); set => SetValue(ActionTextProperty, value); }
    public ICommand ActionCommand   { get => (ICommand)GetValue(ActionCommandProperty); set => SetValue(ActionCommandProperty, value); }

    // --- Visibility helpers used by the template's IsVisible bindings ---

    public bool IsIconVisible        => ResolvedIconSource is not null;
    /// <summary>
    /// Whitespace-only text counts as empty here. The icon keyword check excludes only null and
    /// empty.
    /// </summary>
    public bool IsTitleVisible       => !string.IsNullOrWhiteSpace(Title);
    public bool IsDescriptionVisible => !string.IsNullOrWhiteSpace(Description);
    public bool IsActionVisible      => !string.IsNullOrWhiteSpace(ActionText);
}
