using Softphone.Shared.ViewModels;

#if IOS || MACCATALYST
using Foundation;
using UIKit;
using ObjCRuntime;
#endif

namespace Softphone.Mobile.Core.Views;

public partial class DialPage : ContentPage, IQueryAttributable
{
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
