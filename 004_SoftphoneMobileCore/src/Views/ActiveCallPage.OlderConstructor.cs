/*
 * Builds the active-call page and binds it to the mobile view model passed to its constructor.
 */
using Microsoft.Maui.Controls;
using Softphone.Mobile.Core.ViewModels;
using Softphone.Shared.ViewModels;

namespace Softphone.Mobile.Core.Views;

public partial class ActiveCallPage : ContentPage, IQueryAttributable
{
    public ActiveCallPage(MobileActiveCallViewModel vm)
    {
        InitializeComponent();
        // Assigned after InitializeComponent so that the page's XAML bindings resolve against this
        // view model.
        BindingContext = vm;
    }

    public void ApplyQueryAttributes(IDictionary<string, object> query) { }
}
