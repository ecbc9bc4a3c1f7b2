/*
 * Builds the audio list's row template in code. Each item becomes a swipe view: the revealed right
 * action and a tap on the row both send the item to the view model's select command, and a leading
 * play button sends it to the play command and shows its playing state.
 */
using Softphone.Mobile.Core.Controls;
using Softphone.Mobile.Core.ViewModels;
namespace Softphone.Mobile.Core.Views;

public partial class AudioPickerPage : ContentPage
{
    /// <summary>
    /// The factory overload builds a new view tree for each row, so rows never share controls.
    /// </summary>
    private static DataTemplate CreateAudioItemTemplate() => new DataTemplate(CreateAudioItemView);

    private static object CreateAudioItemView()
    {
        var selectButton = new SwipeActionButton();
        selectButton.SetValue(SwipeActionButton.KindProperty, SwipeActionKind.Primary);
        selectButton.SetValue(SwipeActionButton.TextProperty, "Select");
        selectButton.SetValue(SwipeActionButton.IconSourceProperty, (ImageSource)"icon_check_white");

        var selectItem = new SwipeItemView { Content = selectButton };
        selectItem.SetBinding(SwipeItemView.CommandProperty, ViewModelBinding("SelectAudioCommand"));
        // A path of "." passes the audio item itself as the parameter.
        selectItem.SetBinding(SwipeItemView.CommandParameterProperty, new Binding("."));

        var rightItems = new SwipeItems
        {
            Mode = SwipeMode.Reveal,
            SwipeBehaviorOnInvoked = SwipeBehaviorOnInvoked.Close
        };
        rightItems.Add(selectItem);

        var playButton = new InlinePlayButton();
        playButton.SetBinding(InlinePlayButton.IsPlayingProperty, new Binding("IsPlaying"));
        playButton.SetBinding(InlinePlayButton.CommandProperty, ViewModelBinding("PlayAudioCommand"));
        playButton.SetBinding(InlinePlayButton.CommandParameterProperty, new Binding("."));

        var row = new ListItemRow();
        row.SetBinding(ListItemRow.TitleProperty, new Binding("Name"));
        row.SetBinding(ListItemRow.SubtitleProperty, new Binding("DurationFormatted"));
        row.SetBinding(ListItemRow.TapCommandProperty, ViewModelBinding("SelectAudioCommand"));
        row.SetBinding(ListItemRow.TapCommandParameterProperty, new Binding("."));
        row.SetValue(ListItemRow.LeadingContentProperty, playButton);

        var swipeView = new SwipeView
        {
            RightItems = rightItems,
            Content = row
        };
        return swipeView;
    }

    /// <summary>
    /// Command bindings walk up the tree to the nearest binding context of this view model type,
    /// since a row's own context is the audio item.
    /// </summary>
    private static Binding ViewModelBinding(string path) =>
        new Binding(path, source: new RelativeBindingSource(
            RelativeBindingSourceMode.FindAncestorBindingContext,
            typeof(AudioPickerViewModel)));
}
