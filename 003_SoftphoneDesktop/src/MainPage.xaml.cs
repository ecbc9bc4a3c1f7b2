/*
 * Counts clicks on a button, rewriting its label after each click and announcing the new label to
 * screen readers.
 */
using System;
using Microsoft.Maui.Accessibility;
using Microsoft.Maui.Controls;

namespace Softphone.Desktop
{
    public partial class MainPage : ContentPage
    {
        private int count;

        public MainPage()
        {
            InitializeComponent();
        }

        private void OnCounterClicked(object? sender, EventArgs e)
        {
            count++;

            // Only a count of 1 gets singular "time"; 2 gives "Clicked 2 times".
            if (count == 1)
                CounterBtn.Text = $"Clicked {count} time";
            else
                CounterBtn.Text = $"Clicked {count} times";

            SemanticScreenReader.Announce(CounterBtn.Text);
        }
    }
}
