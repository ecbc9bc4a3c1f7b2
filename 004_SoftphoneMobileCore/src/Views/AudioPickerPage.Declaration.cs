using Softphone.Mobile.Core.ViewModels;
using Microsoft.Maui.Controls;
using Softphone.Shared.Helpers;

namespace Softphone.Mobile.Core.Views
{
    public partial class AudioPickerPage : ContentPage
    {
    }
}
