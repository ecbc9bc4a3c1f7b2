/*
 * Binds the waiting-caller labels of the operator console page to properties of
 * ConsoleWaitingCallerViewModel when the page is constructed.
 */
using Microsoft.Maui.Controls;
using Softphone.Shared.ViewModels;
using Softphone.Shared.ViewModels.OperatorConsole;

namespace Softphone.Desktop.Views;

/// <summary>
/// Operator console page.
/// </summary>
public partial class ConsolePage : ContentView
{
    public ConsolePage()
    {
        InitializeComponent();

        // Each binding names only a path, so values come from each label's BindingContext rather
        // than from a source fixed here.
        _handlers.PositionText.SetBinding(Label.TextProperty, nameof(ConsoleWaitingCallerViewModel.PositionLabel));
        _handlers.CallerNameText.SetBinding(Label.TextProperty, nameof(ConsoleWaitingCallerViewModel.DisplayName));
        _handlers.CallerDetailText.SetBinding(Label.TextProperty, nameof(ConsoleWaitingCallerViewModel.Detail));
        // Visibility is derived from Detail through the converter, so this label's visibility and
        // text follow the same property.
        _handlers.CallerDetailText.SetBinding(VisualElement.IsVisibleProperty, nameof(ConsoleWaitingCallerViewModel.Detail), converter: new PhoneNumberDisplayToBoolConverter());
        _handlers.WaitText.SetBinding(Label.TextProperty, nameof(ConsoleWaitingCallerViewModel.WaitLabel));
    }
}
