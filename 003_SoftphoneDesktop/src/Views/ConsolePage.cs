/*
 * Builds in code the row view for directory results: a two-column grid bound to Name and
 * DisplayDetail, whose taps go to root's OnDirectoryResultTapped handler. Styles come from
 * LookupResource, which checks root's resources before the application's.
 */
using System.Runtime.CompilerServices;

using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;

using DataModels.ApiModels.OperatorConsole;

using Softphone.Desktop.ViewModels;
using Softphone.Desktop.ViewModels.Popups;
using Softphone.Desktop.Resources.Popups;

using CommunityToolkit.Mvvm.Input;

namespace Softphone.Desktop.Views;

public partial class ConsolePage : ContentView
{
    private sealed partial class cp
    {
        internal object LoadDataTemplate()
        {
            var tapGesture = new TapGestureRecognizer();
            // The recognizer sits on the grid, so a tap anywhere in the row reaches the handler.
            tapGesture.Tapped += root.OnDirectoryResultTapped;

            // The Star column gives the name all leftover width, while the Auto column fits the
            // detail text.
            var grid = new Grid
            {
                Padding = new Thickness(8, 6),
                ColumnDefinitions = new ColumnDefinitionCollection
                {
                    new ColumnDefinition(GridLength.Star),
                    new ColumnDefinition(GridLength.Auto)
                },
                ColumnSpacing = 8,
                GestureRecognizers = { tapGesture }
            };

            var nameLabel = new Label
            {
                Style = (Style)LookupResource("BodyMedium")
            };
            Grid.SetColumn(nameLabel, 0);
            nameLabel.SetBinding(Label.TextProperty, new Binding("Name"));

            var detailLabel = new Label
            {
                Style = (Style)LookupResource("BodySmall")
            };
            Grid.SetColumn(detailLabel, 1);
            detailLabel.SetBinding(Label.TextProperty, new Binding("DisplayDetail"));
            detailLabel.SetAppTheme<object>(
                Label.TextColorProperty,
                new DynamicResource("TextSecondary"),
                new DynamicResource("TextSecondaryDark"));

            grid.Children.Add(nameLabel);
            grid.Children.Add(detailLabel);

            return grid;
        }

        private object LookupResource(string key)
        {
            if (root.Resources.TryGetValue(key, out var value))
                return value;

            // A null Application.Current makes the comparison false, returning null.
            return Application.Current?.Resources.TryGetValue(key, out value) == true ? value : null;
        }
    }
}
