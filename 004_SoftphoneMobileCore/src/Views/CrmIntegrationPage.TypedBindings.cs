/*
 * Builds typed bindings from the page's CRM view model to its account name, connection details,
 * loading flag and connect and disconnect commands, one small static factory per property. Each
 * lambda takes a CrmIntegrationViewModel, so the bindings resolve only against a binding context
 * of that type.
 */
using Microsoft.Maui.Controls;
using Softphone.Mobile.Core.ViewModels;

namespace Softphone.Mobile.Core.Views;

public partial class CrmIntegrationPage : ContentPage
{
    /// <summary>
    /// The lambda is static, so it captures no page state and one factory can serve any element.
    /// </summary>
    private static BindingBase CreateAccountDisplayNameBinding() =>
        Binding.Create(static (CrmIntegrationViewModel vm) => vm.AccountDisplayName);

    private static BindingBase CreateIsConnectedBinding() =>
        Binding.Create(static (CrmIntegrationViewModel vm) => vm.IsConnected);

    private static BindingBase CreateConnectedProviderBinding() =>
        Binding.Create(static (CrmIntegrationViewModel vm) => vm.ConnectedProvider);

    private static BindingBase CreateConnectedEmailBinding() =>
        Binding.Create(static (CrmIntegrationViewModel vm) => vm.ConnectedEmail);

    private static BindingBase CreateConnectedAtBinding() =>
        Binding.Create(static (CrmIntegrationViewModel vm) => vm.ConnectedAt);

    private static BindingBase CreateDisconnectCommandBinding() =>
        Binding.Create(static (CrmIntegrationViewModel vm) => vm.DisconnectCommand);

    private static BindingBase CreateIsLoadingBinding() =>
        Binding.Create(static (CrmIntegrationViewModel vm) => vm.IsLoading);

    /// <summary>
    /// Each provider's connect command has its own binding factory.
    /// </summary>
    private static BindingBase CreateConnectToHubSpotCommandBinding() =>
        Binding.Create(static (CrmIntegrationViewModel vm) => vm.ConnectToHubSpotCommand);

    private static BindingBase CreateConnectToZohoCommandBinding() =>
        Binding.Create(static (CrmIntegrationViewModel vm) => vm.ConnectToZohoCommand);
}
