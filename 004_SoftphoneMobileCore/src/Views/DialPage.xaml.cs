using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Maui.ApplicationModel;
using Softphone.Shared.ViewModels;

#if MACCATALYST
using UIKit;
using CoreGraphics;
using Foundation;
#endif

namespace Softphone.Mobile.Core.Views;

public partial class DialPage : ContentPage, IQueryAttributable
{
    private readonly DialViewModel _viewModel;

    /// <summary>
    /// The number display built by InitializeComponent; the paste gesture attaches to it.
    /// </summary>
    private Entry PhoneNumberDisplay;

    private bool _pasteAttached;

#if MACCATALYST
    private PasteMenuDelegate? _pasteMenuDelegate;
    private UIEditMenuInteraction? _editMenuInteraction;
#endif

    [System.Diagnostics.CodeAnalysis.SetsRequiredMembers]
    public DialPage(DialViewModel viewModel)
    {
        ViewModel = viewModel;
        _viewModel = viewModel;
        BindingContext = viewModel;
        InitializeComponent();
        // The native view exists only once the handler is set, so the paste gesture is attached then.
        PhoneNumberDisplay.HandlerChanged += (_, _) => TryAttachPasteGesture();
    }

    private void TryAttachPasteGesture()
    {
        if (_pasteAttached)
        {
            return;
        }

        if (PhoneNumberDisplay.Handler?.PlatformView is null)
        {
            return;
        }

#if MACCATALYST
        var nativeView = (UIView)PhoneNumberDisplay.Handler.PlatformView;

        nativeView.UserInteractionEnabled = true;

        if (OperatingSystem.IsIOSVersionAtLeast(16))
        {
            _pasteMenuDelegate = new PasteMenuDelegate(() =>
                _viewModel.PasteNumberCommand.Execute(null));

            _editMenuInteraction = new UIEditMenuInteraction(_pasteMenuDelegate);
            nativeView.AddInteraction(_editMenuInteraction);

            var longPressGesture = new UILongPressGestureRecognizer(recognizer =>
            {
                if (recognizer.State != UIGestureRecognizerState.Began)
                {
                    return;
                }

                var location = recognizer.LocationInView(nativeView);
                var configuration = UIEditMenuConfiguration.Create(null, location);
                _editMenuInteraction?.PresentEditMenu(configuration);
            })
            {
                MinimumPressDuration = 0.5
            };

            nativeView.AddGestureRecognizer(longPressGesture);
        }
        else
        {
            var longPressGesture = new UILongPressGestureRecognizer(recognizer =>
            {
                if (recognizer.State != UIGestureRecognizerState.Began)
                {
                    return;
                }

                // Fallback: directly execute PasteNumber command on long press.
                MainThread.BeginInvokeOnMainThread(() =>
                    _viewModel.PasteNumberCommand.Execute(null));
            })
            {
                MinimumPressDuration = 0.5
            };

            nativeView.AddGestureRecognizer(longPressGesture);
        }

        _pasteAttached = true;
#endif
    }
}
