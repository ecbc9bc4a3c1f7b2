using System.Collections;
using Softphone.Mobile.Core.Models;

namespace Softphone.Mobile.Core.Controls
{
    /// <summary>
    /// Generic bottom-sheet picker. Bind <see cref="Items"/> to anything you want
    /// (user extensions, phone numbers, etc.) — rows render as a title + optional
    /// subtitle with a leading avatar and a check on the selected row. Tapping a
    /// row writes <see cref="SelectedItem"/> and closes the sheet.
    ///
    /// Bound by the host page, typically:
    ///
    ///     <controls:SelectionSheet IsOpen="{Binding SomeSheetOpen}"
    ///                              Title="Pick a thing"
    ///                              Items="{Binding ThingsUi}"
    ///                              SelectedItem="{Binding SelectedThing, Mode=TwoWay}" />
    ///
    /// Rows just need to implement <see cref="ISelectionItem"/>.
    /// </summary>
    public partial class SelectionSheet : ContentView
    {
        public static readonly BindableProperty IsOpenProperty =
            BindableProperty.Create(nameof(IsOpen), typeof(bool), typeof(SelectionSheet), null,
                BindingMode.TwoWay,
                propertyChanged: OnIsOpenChanged);

        public static readonly BindableProperty TitleProperty =
            BindableProperty.Create(nameof(Title), typeof(string), typeof(SelectionSheet), "Select",
                BindingMode.OneWay);

        public static readonly BindableProperty ItemsProperty =
            BindableProperty.Create(nameof(Items), typeof(IEnumerable), typeof(SelectionSheet), null,
                BindingMode.OneWay);

        public static readonly BindableProperty SelectedItemProperty =
            BindableProperty.Create(nameof(SelectedItem), typeof(ISelectionItem), typeof(SelectionSheet), null,
                BindingMode.TwoWay);

        /// <summary>
        /// Runs only when IsOpen actually changes, so the constructor sets the closed state itself.
        /// </summary>
        private static void OnIsOpenChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var sheet = (SelectionSheet)bindable;
            bool isOpen = (bool)newValue;
            sheet.IsVisible = isOpen;
            // Keeps the hidden sheet from swallowing taps meant for the page underneath.
            sheet.InputTransparent = !isOpen;
        }

        public bool IsOpen
        {
            get => (bool)GetValue(IsOpenProperty);
            set => SetValue(IsOpenProperty, value);
        }

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        public IEnumerable? Items
        {
            get => (IEnumerable?)GetValue(ItemsProperty);
            set => SetValue(ItemsProperty, value);
        }

        public ISelectionItem? SelectedItem
        {
            get => (ISelectionItem?)GetValue(SelectedItemProperty);
            set => SetValue(SelectedItemProperty, value);
        }

        /// <summary>
        /// Command the row data templates bind to when tapped. Sets
        /// <see cref="SelectedItem"/> and closes the sheet.
        /// </summary>
        public System.Windows.Input.ICommand SelectItemCommand { get; }

        public SelectionSheet()
        {
            // Assigned before InitializeComponent so the command exists when the row templates
            // bind to it; this property raises no change notification.
            SelectItemCommand = new Command<ISelectionItem>(item =>
            {
                // A null parameter still closes the sheet but keeps the previous selection.
                if (item is not null) SelectedItem = item;
                // Two-way binding writes the closed state back to the host, as with SelectedItem.
                IsOpen = false;
            });

            InitializeComponent();

            // Mirrors the closed state, since IsOpen starts false and never triggers
            // OnIsOpenChanged.
            IsVisible = false;
            InputTransparent = true;
        }

        /// <summary>
        /// Taps inside the panel are meant to stop at the Border's empty recognizer in the XAML, so
        /// only the dimmed area outside it should close here.
        /// </summary>
        private void OnBackdropTapped(object? sender, TappedEventArgs e)
        {
            IsOpen = false;
        }

        private void OnCloseClicked(object? sender, EventArgs e)
        {
            IsOpen = false;
        }
    }
}
