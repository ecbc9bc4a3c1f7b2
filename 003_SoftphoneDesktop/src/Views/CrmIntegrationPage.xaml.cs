using System.Diagnostics.CodeAnalysis;
using Softphone.Desktop.ViewModels;

namespace Softphone.Desktop.Views;

/// <summary>
/// Page for managing CRM integrations (HubSpot, Zoho).
/// Allows users to connect/disconnect CRM accounts and view integration status.
/// </summary>
public partial class CrmIntegrationPage : ContentPage
{
    /// <summary>
    /// The page keeps no logic of its own; status, linking and unlinking are driven by the XAML and
    /// its bindings.
    /// </summary>
    public CrmIntegrationPage()
    {
        // Builds the elements declared in the XAML, so it must run before any of them is touched.
        InitializeComponent();
    }
}
