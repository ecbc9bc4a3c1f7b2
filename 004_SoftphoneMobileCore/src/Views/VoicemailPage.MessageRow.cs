/*
 * Builds, in code, the view for one voicemail row: a SwipeView that wraps a ListItemRow and
 * carries swipe actions on both sides. The row's own fields bind to the voicemail item. Every
 * command binds to a VoicemailViewModel found up the visual tree, and the item itself is passed as
 * the command parameter. The swipe items and the footer pill buttons bind to the same three
 * command paths, so either gesture triggers the same view-model command. Styles, brushes and
 * converters come from LookupResource, which throws when a key is missing.
 */
using Microsoft.Maui.Controls.Shapes;
using Softphone.Mobile.Core.Controls;
using Softphone.Mobile.Core.ViewModels.Voicemail;

namespace Softphone.Mobile.Core.Views;

public partial class VoicemailPage : ContentPage
{
    /// <summary>
    /// Each call builds a new tree, so no control is shared between rows. Plain Bindings resolve
    /// against the row's BindingContext.
    /// </summary>
    private View CreateVoicemailItemView()
    {
        var swipeView = new SwipeView();

        // Reveal leaves the row in place while its actions show, and Close shuts the swipe once an
        // action runs.
        var leftItems = new SwipeItems
        {
            Mode = SwipeMode.Reveal,
            SwipeBehaviorOnInvoked = SwipeBehaviorOnInvoked.Close
        };
        var callSwipeButton = CreateSwipeButton(SwipeActionKind.Success, "icon_dial_white");
        callSwipeButton.SetValue(SwipeActionButton.TextProperty, "Call");
        leftItems.Add(CreateSwipeItem("CallBackCommand", callSwipeButton));
        swipeView.LeftItems = leftItems;

        var rightItems = new SwipeItems
        {
            Mode = SwipeMode.Reveal,
            SwipeBehaviorOnInvoked = SwipeBehaviorOnInvoked.Close
        };
        var readSwipeButton = CreateSwipeButton(SwipeActionKind.Primary, "icon_check_white");
        readSwipeButton.SetBinding(SwipeActionButton.TextProperty,
            new Binding("IsUnread", converter: (IValueConverter)LookupResource("BoolToReadIconConverter")));
        rightItems.Add(CreateSwipeItem("MarkAsReadCommand", readSwipeButton));
        var deleteSwipeButton = CreateSwipeButton(SwipeActionKind.Danger, "icon_trash_white");
        deleteSwipeButton.SetValue(SwipeActionButton.TextProperty, "Delete");
        rightItems.Add(CreateSwipeItem("DeleteVoicemailCommand", deleteSwipeButton));
        swipeView.RightItems = rightItems;

        var row = new ListItemRow();
        row.SetBinding(ListItemRow.TitleProperty, new Binding("CallerName"));
        row.SetBinding(ListItemRow.SubtitleProperty, new Binding("ReceivedTime"));
        row.SetBinding(ListItemRow.DetailProperty, new Binding("AccountName"));
        row.SetBinding(ListItemRow.IsUnreadProperty, new Binding("IsUnread"));

        var playButton = new InlinePlayButton();
        playButton.SetBinding(InlinePlayButton.IsPlayingProperty, new Binding("IsPlaying"));
        // The command comes from the ancestor view model, while "." passes the voicemail item, so
        // one PlayPauseCommand can serve every row.
        playButton.SetBinding(InlinePlayButton.CommandProperty, AncestorBinding("PlayPauseCommand"));
        playButton.SetBinding(InlinePlayButton.CommandParameterProperty, new Binding("."));
        row.SetValue(ListItemRow.LeadingContentProperty, playButton);

        var trailing = new VerticalStackLayout
        {
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.End,
            Spacing = 2
        };

        var durationLabel = new Label();
        durationLabel.SetBinding(Label.TextProperty, new Binding("Duration"));
        durationLabel.SetValue(VisualElement.StyleProperty, LookupResource("TitleSmall"));
        durationLabel.HorizontalOptions = LayoutOptions.End;
        trailing.Children.Add(durationLabel);

        var unreadDot = new Ellipse();
        // SetAppTheme switches between the two resources when the app moves between light and dark
        // themes.
        unreadDot.SetAppTheme(Shape.FillProperty, LookupResource("CallAccept"), LookupResource("CallAcceptDark"));
        unreadDot.WidthRequest = 10;
        unreadDot.HeightRequest = 10;
        unreadDot.HorizontalOptions = LayoutOptions.End;
        unreadDot.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsUnread"));
        trailing.Children.Add(unreadDot);

        row.SetValue(ListItemRow.TrailingContentProperty, trailing);

        var footer = new VerticalStackLayout { Spacing = 0 };

        var transcriptionLabel = new Label();
        transcriptionLabel.SetBinding(Label.TextProperty, new Binding("TranscriptionText"));
        transcriptionLabel.SetValue(VisualElement.StyleProperty, LookupResource("Caption"));
        // This local value is set after the style, and a local value takes precedence over the
        // style's font size.
        transcriptionLabel.FontSize = 13;
        transcriptionLabel.MaxLines = 3;
        transcriptionLabel.LineBreakMode = LineBreakMode.TailTruncation;
        transcriptionLabel.Margin = new Thickness(0, 12, 0, 0);
        transcriptionLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("HasTranscription"));
        footer.Children.Add(transcriptionLabel);

        // The three star columns share the width equally, and CreatePillButton places the buttons
        // in columns 0, 1 and 2.
        var actions = new Grid
        {
            ColumnSpacing = 8,
            ColumnDefinitions = new ColumnDefinitionCollection(
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Star)),
            Margin = new Thickness(0, 8, 0, 0)
        };

        var callButton = CreatePillButton(0, PillButtonKind.Success, "CallBackCommand");
        callButton.SetValue(PillButton.TextProperty, "Call");
        actions.Children.Add(callButton);

        var readButton = CreatePillButton(1, PillButtonKind.Secondary, "MarkAsReadCommand");
        readButton.SetBinding(PillButton.TextProperty,
            new Binding("IsUnread", converter: (IValueConverter)LookupResource("BoolToReadIconConverter")));
        actions.Children.Add(readButton);

        var deleteButton = CreatePillButton(2, PillButtonKind.Danger, "DeleteVoicemailCommand");
        deleteButton.SetValue(PillButton.TextProperty, "Delete");
        actions.Children.Add(deleteButton);

        footer.Children.Add(actions);
        row.SetValue(ListItemRow.FooterContentProperty, footer);

        swipeView.Content = row;
        return swipeView;
    }

    /// <summary>
    /// The string converts implicitly to an ImageSource that loads the named image file.
    /// </summary>
    private static SwipeActionButton CreateSwipeButton(SwipeActionKind kind, string iconFile)
    {
        var button = new SwipeActionButton();
        button.SetValue(SwipeActionButton.KindProperty, kind);
        button.SetValue(SwipeActionButton.IconSourceProperty, (ImageSource)iconFile);
        return button;
    }

    /// <summary>
    /// The SwipeItemView receives the command and parameter bindings, so the button inside it only
    /// supplies the visuals.
    /// </summary>
    private static SwipeItemView CreateSwipeItem(string commandPath, SwipeActionButton button)
    {
        var item = new SwipeItemView();
        item.SetBinding(SwipeItemView.CommandProperty, AncestorBinding(commandPath));
        item.SetBinding(SwipeItemView.CommandParameterProperty, new Binding("."));
        item.Content = button;
        return item;
    }

    /// <summary>
    /// The column is set as a Grid attached property, which only takes effect once the button is
    /// added to the actions grid.
    /// </summary>
    private static PillButton CreatePillButton(int column, PillButtonKind kind, string commandPath)
    {
        var button = new PillButton();
        button.SetValue(Grid.ColumnProperty, column);
        button.SetValue(PillButton.KindProperty, kind);
        button.SetBinding(PillButton.CommandProperty, AncestorBinding(commandPath));
        button.SetBinding(PillButton.CommandParameterProperty, new Binding("."));
        return button;
    }

    /// <summary>
    /// FindAncestorBindingContext walks up the visual tree to the first ancestor whose
    /// BindingContext is a VoicemailViewModel. The path is then resolved on that view model rather
    /// than on the row's item.
    /// </summary>
    private static Binding AncestorBinding(string path) =>
        new(path, source: new RelativeBindingSource(
            RelativeBindingSourceMode.FindAncestorBindingContext, typeof(VoicemailViewModel)));

    /// <summary>
    /// Keys are looked up on the page first, then in the application's resources, so a page
    /// resource shadows an app resource with the same key. Callers cast the returned object, so a
    /// resource of the wrong type fails at that cast.
    /// </summary>
    private object LookupResource(string key)
    {
        if (Resources.TryGetValue(key, out var value))
            return value;
        // When Application.Current is null, the ?. yields null, the comparison is false, and the
        // lookup falls through to the exception.
        if (Application.Current?.Resources.TryGetValue(key, out value) == true)
            return value;
        throw new KeyNotFoundException($"StaticResource not found for key {key}");
    }
}
