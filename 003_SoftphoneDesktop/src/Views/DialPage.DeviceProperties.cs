/*
 * Declares the view's two-way bindable input and output audio device selections, each sending
 * changes to its own callback.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Layouts;
using Softphone.Shared.Services;
using Softphone.Shared.Services.Interfaces;
using Softphone.Shared.ViewModels;

namespace Softphone.Desktop.Views;

public partial class DialPage : ContentView
{
    /// <summary>
    /// Two-way mode pushes a device set on the view back to the bound source.
    /// </summary>
    public static readonly BindableProperty SelectedInputDeviceProperty =
        BindableProperty.Create(nameof(SelectedInputDevice), typeof(AudioDevice), typeof(DialPage),
            default(AudioDevice?), BindingMode.TwoWay, propertyChanged: OnInputDeviceChanged);

    /// <summary>
    /// Defaults to null, so no output device is selected until one is bound or set.
    /// </summary>
    public static readonly BindableProperty SelectedOutputDeviceProperty =
        BindableProperty.Create(nameof(SelectedOutputDevice), typeof(AudioDevice), typeof(DialPage),
            default(AudioDevice?), BindingMode.TwoWay, propertyChanged: OnOutputDeviceChanged);
}
