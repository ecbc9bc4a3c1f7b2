/*
 * Resource dictionary whose entries are loaded from its paired XAML markup.
 */
using Microsoft.Maui.Controls;

namespace Softphone.Mobile.Core.Resources.Styles
{
    public partial class Typography : ResourceDictionary
    {
        public Typography()
        {
            // Without this call, the dictionary holds no entries.
            InitializeComponent();
        }
    }
}
