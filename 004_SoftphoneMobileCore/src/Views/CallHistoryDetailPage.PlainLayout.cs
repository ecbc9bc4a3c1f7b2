/*
 * Builds the call-detail page in code, binding labels, buttons and section visibility to the
 * detail view model.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;
using Microsoft.Maui.Storage;
using Softphone.Shared.ViewModels;

namespace Softphone.Mobile.Core.Views;

public partial class CallHistoryDetailPage : ContentPage
{
    /// <summary>
    /// Nested visibility: recording and transcript sections appear only when HasData and their own
    /// flag are true.
    /// </summary>
    private void InitializeComponent()
    {
        this.SetBinding(TitleProperty, static (CallHistoryDetailViewModel vm) => vm.Title);

        var headerLabel = new Label
        {
            FontSize = 22,
            FontAttributes = FontAttributes.Bold,
            HorizontalTextAlignment = TextAlignment.Center
        };
        headerLabel.SetBinding(Label.TextProperty, static (CallHistoryDetailViewModel vm) => vm.Title);

        var errorLabel = new Label
        {
            TextColor = Colors.Red,
            HorizontalTextAlignment = TextAlignment.Center
        };
        errorLabel.SetBinding(VisualElement.IsVisibleProperty, static (CallHistoryDetailViewModel vm) => vm.HasError);
        errorLabel.SetBinding(Label.TextProperty, static (CallHistoryDetailViewModel vm) => vm.ErrorMessage);

        var callTypeIconLabel = new Label { FontSize = 32, HorizontalTextAlignment = TextAlignment.Center };
        callTypeIconLabel.SetBinding(Label.TextProperty, static (CallHistoryDetailViewModel vm) => vm.CallTypeIcon);

        var contactNameLabel = new Label { FontSize = 20, FontAttributes = FontAttributes.Bold, HorizontalTextAlignment = TextAlignment.Center };
        contactNameLabel.SetBinding(Label.TextProperty, static (CallHistoryDetailViewModel vm) => vm.ContactName);

        var contactNumberLabel = new Label { HorizontalTextAlignment = TextAlignment.Center };
        contactNumberLabel.SetBinding(Label.TextProperty, static (CallHistoryDetailViewModel vm) => vm.ContactNumber);
        contactNumberLabel.SetBinding(SemanticProperties.DescriptionProperty, static (CallHistoryDetailViewModel vm) => vm.ContactNumber);

        var callMetaLabel = new Label { HorizontalTextAlignment = TextAlignment.Center };
        callMetaLabel.SetBinding(Label.TextProperty, static (CallHistoryDetailViewModel vm) => vm.CallMetaLine);

        var durationLabel = new Label();
        durationLabel.SetBinding(Label.TextProperty, static (CallHistoryDetailViewModel vm) => vm.DurationFormatted);

        var dispositionLabel = new Label();
        dispositionLabel.SetBinding(Label.TextProperty, static (CallHistoryDetailViewModel vm) => vm.DispositionText);

        var playerView = new ContentView();
        playerView.SetBinding(BindableObject.BindingContextProperty, static (CallHistoryDetailViewModel vm) => vm.Player);

        var downloadButton = new Button { Text = "Download recording" };
        downloadButton.SetBinding(Button.CommandProperty, static (CallHistoryDetailViewModel vm) => vm.DownloadRecordingCommand);

        var recordingSection = new VerticalStackLayout
        {
            Spacing = 8,
        };
        recordingSection.Add(playerView);
        recordingSection.Add(downloadButton);
        recordingSection.SetBinding(VisualElement.IsVisibleProperty, static (CallHistoryDetailViewModel vm) => vm.HasRecording);

        var transcriptSummaryLabel = new Label();
        transcriptSummaryLabel.SetBinding(Label.TextProperty, static (CallHistoryDetailViewModel vm) => vm.CallDetail?.TranscriptSummary);

        var sentimentLabel = new Label { FontAttributes = FontAttributes.Italic };
        sentimentLabel.SetBinding(Label.TextProperty, static (CallHistoryDetailViewModel vm) => vm.CallDetail?.Sentiment);
        sentimentLabel.SetBinding(SemanticProperties.DescriptionProperty, static (CallHistoryDetailViewModel vm) => vm.CallDetail?.Sentiment);

        var fullTranscriptButton = new Button { Text = "View full transcript" };
        fullTranscriptButton.SetBinding(Button.CommandProperty, static (CallHistoryDetailViewModel vm) => vm.ViewFullTranscriptCommand);

        var transcriptSection = new VerticalStackLayout
        {
            Spacing = 8,
        };
        transcriptSection.Add(transcriptSummaryLabel);
        transcriptSection.Add(sentimentLabel);
        transcriptSection.Add(fullTranscriptButton);
        transcriptSection.SetBinding(VisualElement.IsVisibleProperty, static (CallHistoryDetailViewModel vm) => vm.HasTranscript);

        var addContactButton = new Button { Text = "Add to address book" };
        addContactButton.SetBinding(Button.CommandProperty, static (CallHistoryDetailViewModel vm) => vm.AddToAddressBookCommand);
        addContactButton.SetBinding(VisualElement.IsVisibleProperty, static (CallHistoryDetailViewModel vm) => vm.CanAddContact);

        var callBackButton = new Button { Text = "Call back" };
        callBackButton.SetBinding(Button.CommandProperty, static (CallHistoryDetailViewModel vm) => vm.CallBackCommand);

        var dataLayout = new VerticalStackLayout
        {
            Spacing = 12,
        };
        dataLayout.Add(callTypeIconLabel);
        dataLayout.Add(contactNameLabel);
        dataLayout.Add(contactNumberLabel);
        dataLayout.Add(callMetaLabel);
        dataLayout.Add(durationLabel);
        dataLayout.Add(dispositionLabel);
        dataLayout.Add(recordingSection);
        dataLayout.Add(transcriptSection);
        dataLayout.Add(addContactButton);
        dataLayout.Add(callBackButton);
        dataLayout.SetBinding(VisualElement.IsVisibleProperty, static (CallHistoryDetailViewModel vm) => vm.HasData);

        var rootLayout = new VerticalStackLayout
        {
            Padding = 16,
            Spacing = 12,
        };
        rootLayout.Add(headerLabel);
        rootLayout.Add(errorLabel);
        rootLayout.Add(dataLayout);

        Content = new ScrollView { Content = rootLayout };
    }
}
