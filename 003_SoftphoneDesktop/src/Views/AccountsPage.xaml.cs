/*
 * Shows the accounts view, binding it to the injected view model and reloading the accounts each
 * time OnActivated runs.
 */
using Softphone.Desktop.ViewModels;
using System;

namespace Softphone.Desktop.Views;
public partial class AccountsPage : ContentView
{
    private readonly AccountsViewModel _viewModel;

    public AccountsPage(AccountsViewModel viewModel)
    {
        InitializeComponent();
        _viewModel = viewModel;
        // The page's XAML bindings read from this view model.
        BindingContext = _viewModel;
    }

    public async void OnActivated()
    {
        try
        {
            await _viewModel.LoadAccountsAsync();
        }
        catch (Exception)
        {
        }
    }
}
