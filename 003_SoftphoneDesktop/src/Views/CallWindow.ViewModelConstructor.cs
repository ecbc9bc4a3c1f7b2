using System.Diagnostics.CodeAnalysis;
using Softphone.Mobile.Core.ViewModels;
using Softphone.Shared.ViewModels;
using Softphone.Shared.Models;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Softphone.Desktop.Views;

[ExcludeFromCodeCoverage]
public partial class CallWindow : ContentPage
{
	/// <summary>
	/// Initializes a new instance of the <see cref="CallWindow" /> class.
	/// </summary>
	/// <param name="viewModel">The view model.</param>
	public CallWindow(CallViewModel viewModel)
	    {
	        InitializeComponent();
	        // Every binding in the page, including the keypad's visibility and all button
	        // commands, resolves against this view model; a null one leaves them unbound.
	        BindingContext = viewModel;
	    }
	}
