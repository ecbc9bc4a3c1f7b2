using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.Controls;
using Softphone.Mobile.Core.Services;

namespace Softphone.Mobile.Core.Behaviors;

/// <summary>
/// Copies <see cref="Text"/> to the clipboard when the view it is attached to is long-pressed,
/// then shows <see cref="Message"/> as a short toast. An empty text copies nothing.
/// </summary>
public class CopyOnLongPressBehavior : Behavior<View>
{
    public static readonly BindableProperty TextProperty =
        BindableProperty.Create(nameof(Text), typeof(string), typeof(CopyOnLongPressBehavior));

    public static readonly BindableProperty MessageProperty =
        BindableProperty.Create(nameof(Message), typeof(string), typeof(CopyOnLongPressBehavior));

    public string? Text
    {
        get => (string?)GetValue(TextProperty);
        set => SetValue(TextProperty, value);
    }

    public string? Message
    {
        get => (string?)GetValue(MessageProperty);
        set => SetValue(MessageProperty, value);
    }

    /// <summary>
    /// How long the pointer must stay down to count as a long press.
    /// </summary>
    private static readonly TimeSpan LongPressDuration = TimeSpan.FromMilliseconds(500);

    private readonly PointerGestureRecognizer _pointer = new();
    private View? _view;
    private DateTime? _pressedAt;

    public CopyOnLongPressBehavior()
    {
        _pointer.PointerPressed += (_, _) => _pressedAt = DateTime.UtcNow;
        _pointer.PointerReleased += OnPointerReleased;
    }

    protected override void OnAttachedTo(View bindable)
    {
        base.OnAttachedTo(bindable);
        _view = bindable;
        // The behavior's own bindings ("ContactNumber") are written against the view's context.
        BindingContext = bindable.BindingContext;
        bindable.BindingContextChanged += OnViewBindingContextChanged;
        bindable.GestureRecognizers.Add(_pointer);
    }

    protected override void OnDetachingFrom(View bindable)
    {
        bindable.GestureRecognizers.Remove(_pointer);
        bindable.BindingContextChanged -= OnViewBindingContextChanged;
        _view = null;
        base.OnDetachingFrom(bindable);
    }

    private void OnViewBindingContextChanged(object? sender, EventArgs e) => BindingContext = _view?.BindingContext;

    private async void OnPointerReleased(object? sender, PointerEventArgs e)
    {
        var pressedAt = _pressedAt;
        _pressedAt = null;
        if (pressedAt is null || DateTime.UtcNow - pressedAt.Value < LongPressDuration || string.IsNullOrEmpty(Text))
            return;

        await Clipboard.Default.SetTextAsync(Text);
        if (!string.IsNullOrEmpty(Message))
            NativeToast.Show(Message);
    }
}
