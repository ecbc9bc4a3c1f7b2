/*
 * Shows the call history list on the desktop and opens a record's detail inside the desktop shell.
 * Activation loads accounts, syncs call history through the sync service and then reloads the
 * list, in that order. Each loaded row gets a tap command bound to its own item. Hovering a row
 * reveals its delete button, and both that button and the row's menu item delete through the view
 * model's delete command.
 */
using Microsoft.Extensions.DependencyInjection;
using Softphone.Mobile.Core.Controls;
using Softphone.Mobile.Core.Views;
using Softphone.Shared.ViewModels;
using Softphone.Shared.Models;

namespace Softphone.Desktop.Views;

public partial class CallHistoryPage : ContentView
{
    private readonly CallHistoryViewModel _viewModel;
    private readonly IServiceProvider _serviceProvider;

    public CallHistoryPage(CallHistoryViewModel viewModel, IServiceProvider serviceProvider)
    {
        InitializeComponent();
        _viewModel = viewModel;
        _serviceProvider = serviceProvider;
        BindingContext = _viewModel;
    }

    public async void OnActivated()
    {
        try
        {
            await _viewModel.LoadAccountsAsync();
            // The calls the portal has recorded since the last sync join the local history first.
            await _serviceProvider.GetRequiredService<Softphone.Shared.Services.Interfaces.ISyncService>().SyncCallHistoryAsync();
            await _viewModel.LoadCallHistoryAsync();
        }
        catch (Exception)
        {
        }
    }

    private void OnCallHistoryRowLoaded(object? sender, EventArgs e)
    {
        if (sender is ListItemRow row && row.BindingContext is CallHistoryItemViewModel item)
        {
            // The command ignores its parameter and uses the item captured when the row loaded.
            row.TapCommand = new Command<object>(_ => NavigateToCallDetail(item.CallRecord));
            row.TapCommandParameter = item;
        }
    }

    private void NavigateToCallDetail(CallRecord record)
    {
        var shell = this.GetDesktopShell();
        // Without a desktop shell, the view model's detail command handles navigation instead.
        if (shell == null)
        {
            _ = _viewModel.ViewCallDetailCommand.ExecuteAsync(record);
            return;
        }

        var vm = _serviceProvider.GetRequiredService<CallHistoryDetailViewModel>();
        vm.RecordId = record.Id.ToString();
        // The system call id is set only when the record has one and is otherwise left as the view
        // model holds it.
        if (record.SystemCallId.HasValue)
            vm.SystemCallId = record.SystemCallId.Value.ToString();

        var page = _serviceProvider.GetRequiredService<CallHistoryDetailPage>();
        var originalContent = page.Content;
        // The content is detached first because a view can have only one parent; the wrapper then
        // supplies the detail view model as binding context for it.
        page.Content = null;

        var wrapper = new ContentView 
        { 
            BindingContext = vm,
            BackgroundColor = Colors.Transparent 
        };
        wrapper.Content = originalContent;

        // The title falls back to "Call Detail" when there is no contact display name.
        shell.PushContent(wrapper, record.GetContactDisplayName() ?? "Call Detail");
    }

    private async void OnDeleteMenuItemClicked(object? sender, EventArgs e)
    {
        if (sender is MenuFlyoutItem menuItem && 
            menuItem.CommandParameter is CallHistoryItemViewModel item)
        {
            await _viewModel.DeleteRecordCommand.ExecuteAsync(item);
        }
    }

    private void OnCallHistoryPointerEntered(object? sender, PointerEventArgs e)
    {
        if (sender is Grid grid)
        {
            // The delete button is taken as the first Border child that has a gesture recognizer;
            // if there is none, nothing changes.
            var border = grid.Children
                .OfType<Border>()
                .FirstOrDefault(b => b.GestureRecognizers.Count > 0);
            
            if (border != null)
            {
                border.IsVisible = true;
            }
        }
    }

    private void OnCallHistoryPointerExited(object? sender, PointerEventArgs e)
    {
        if (sender is Grid grid)
        {
            var border = grid.Children
                .OfType<Border>()
                .FirstOrDefault(b => b.GestureRecognizers.Count > 0);
            
            if (border != null)
            {
                border.IsVisible = false;
            }
        }
    }

    private async void OnHoverDeleteCallTapped(object? sender, TappedEventArgs e)
    {
        // The parameter is the item the row's tap gesture passes in.
        if (e.Parameter is CallHistoryItemViewModel item)
        {
            await _viewModel.DeleteRecordCommand.ExecuteAsync(item);
        }
    }
}
