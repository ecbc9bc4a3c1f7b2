using Softphone.Shared.ViewModels;

#if IOS || MACCATALYST
using Foundation;
using UIKit;
using ObjCRuntime;
#endif

namespace Softphone.Mobile.Core.Views;

public partial class DialPage : ContentPage, IQueryAttributable
{
    void IQueryAttributable.ApplyQueryAttributes(IDictionary<string, object> query)
    {
        if (query.TryGetValue("prefix", out var raw) && raw is string prefix)
        {
            query.Remove("prefix");
            if ((BindingContext as DialViewModel) is { } vm && vm.DialedNumber.Length == 0)
                vm.DialedNumber = prefix;
        }
    }

#if IOS || MACCATALYST
    internal class PasteMenuDelegate : NSObject, IUIEditMenuInteractionDelegate
    {
        private readonly Action _onPaste;

        public PasteMenuDelegate(Action onPaste) => _onPaste = onPaste;

        [Export("editMenuInteraction:menuForConfiguration:suggestedActions:")]
        public UIMenu GetMenu(UIEditMenuInteraction interaction, UIEditMenuConfiguration configuration, UIMenuElement[] suggestedActions)
        {
            var paste = UIAction.Create("Paste", null, null, _ =>
            {
                _onPaste();
            });
            return UIMenu.Create(string.Empty, [paste]);
        }
    }
#endif
}
