using System.Collections.Generic;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Softphone.Mobile.Core.Behaviors;
using Softphone.Mobile.Core.Controls;
using Softphone.Mobile.Core.Extensions;
using Softphone.Mobile.Core.Markup;
using Softphone.Shared.ViewModels;

namespace Softphone.Mobile.Core.Views;

public partial class CallHistoryDetailPage : ContentPage
{
	/// <summary>
	/// Builds the page in code, then binds it to the view model the container hands in.
	/// </summary>
	public CallHistoryDetailPage(CallHistoryDetailViewModel viewModel)
	{
		InitializeComponent();
		BindingContext = viewModel;
	}

	[System.CodeDom.Compiler.GeneratedCode("Microsoft.Maui.Controls.SourceGen", "1.0.0.0")]
	private void InitializeComponent()
	{
		this.SetBinding(TitleProperty, "Title");
		SetThemeResource(this, BackgroundColorProperty, "SurfacePrimary", "SurfacePrimaryDark");

		// Shell title bar
		var titleLabel = new Label
		{
			FontFamily = "OpenSansSemibold",
			FontSize = 18d,
			VerticalOptions = LayoutOptions.Center,
			HorizontalOptions = LayoutOptions.Start,
			LineBreakMode = LineBreakMode.TailTruncation
		};
		titleLabel.SetBinding(Label.TextProperty, "Title");
		SetThemeResource(titleLabel, Label.TextColorProperty, "AccentPrimary", "TextPrimaryDark");
		Shell.SetTitleView(this, titleLabel);

		var pageStack = new VerticalStackLayout();
		pageStack.SetValue(StackBase.SpacingProperty, LookupStaticResource("SpacingL"));
		pageStack.SetValue(Microsoft.Maui.Controls.Layout.PaddingProperty, LookupStaticResource("SpacingL"));

		// Error notice
		var errorChip = new StatusChip();
		errorChip.SetBinding(VisualElement.IsVisibleProperty, "HasError");
		errorChip.SetValue(StatusChip.KindProperty, StatusChipKind.Danger);
		errorChip.SetBinding(StatusChip.TextProperty, "ErrorMessage");
		pageStack.Children.Add(errorChip);

		var dataStack = new VerticalStackLayout();
		dataStack.SetBinding(VisualElement.IsVisibleProperty, "HasData");
		dataStack.SetValue(StackBase.SpacingProperty, LookupStaticResource("SpacingL"));

		// Contact header
		var headerGrid = new Grid
		{
			RowDefinitions =
			{
				new RowDefinition(GridLength.Auto),
				new RowDefinition(GridLength.Auto),
				new RowDefinition(GridLength.Auto)
			},
			ColumnDefinitions =
			{
				new ColumnDefinition(GridLength.Auto),
				new ColumnDefinition(GridLength.Star)
			}
		};
		headerGrid.SetValue(Grid.RowSpacingProperty, LookupStaticResource("SpacingXS"));
		headerGrid.SetValue(Grid.ColumnSpacingProperty, LookupStaticResource("SpacingL"));

		var avatar = new Avatar();
		Grid.SetRowSpan(avatar, 3);
		Grid.SetColumn(avatar, 0);
		avatar.SetValue(Avatar.SizeProperty, AvatarSize.Medium);
		avatar.SetBinding(Avatar.ImageSourceProperty, "CallTypeIcon");
		avatar.SetValue(View.VerticalOptionsProperty, LayoutOptions.Start);
		headerGrid.Children.Add(avatar);

		var contactNameLabel = new Label { LineBreakMode = LineBreakMode.TailTruncation };
		Grid.SetRow(contactNameLabel, 0);
		Grid.SetColumn(contactNameLabel, 1);
		contactNameLabel.SetBinding(Label.TextProperty, "ContactName");
		contactNameLabel.SetValue(VisualElement.StyleProperty, LookupStaticResource("TitleMedium"));
		SetThemeResource(contactNameLabel, Label.TextColorProperty, "AccentPrimary", "AccentPrimaryDark");
		headerGrid.Children.Add(contactNameLabel);

		var contactNumberLabel = new Label { LineBreakMode = LineBreakMode.TailTruncation };
		Grid.SetRow(contactNumberLabel, 1);
		Grid.SetColumn(contactNumberLabel, 1);
		contactNumberLabel.SetBinding(Label.TextProperty, "ContactNumber");
		contactNumberLabel.SetValue(VisualElement.StyleProperty, LookupStaticResource("BodyMedium"));
		SetThemeResource(contactNumberLabel, Label.TextColorProperty, "TextSecondary", "TextSecondaryDark");
		var copyNumberBehavior = new CopyOnLongPressBehavior();
		copyNumberBehavior.SetBinding(CopyOnLongPressBehavior.TextProperty, "ContactNumber");
		copyNumberBehavior.SetBinding(CopyOnLongPressBehavior.MessageProperty, Translate("Common_Copied"));
		contactNumberLabel.Behaviors.Add(copyNumberBehavior);
		headerGrid.Children.Add(contactNumberLabel);

		var callMetaLabel = new Label { LineBreakMode = LineBreakMode.TailTruncation };
		Grid.SetRow(callMetaLabel, 2);
		Grid.SetColumn(callMetaLabel, 1);
		callMetaLabel.SetBinding(Label.TextProperty, "CallMetaLine");
		callMetaLabel.SetValue(VisualElement.StyleProperty, LookupStaticResource("Caption"));
		SetThemeResource(callMetaLabel, Label.TextColorProperty, "TextMuted", "TextMuted");
		headerGrid.Children.Add(callMetaLabel);

		dataStack.Children.Add(headerGrid);

		// Duration and status
		var factsGrid = new Grid
		{
			ColumnDefinitions =
			{
				new ColumnDefinition(GridLength.Star),
				new ColumnDefinition(GridLength.Star)
			}
		};
		factsGrid.SetValue(Grid.ColumnSpacingProperty, LookupStaticResource("SpacingL"));

		var durationStack = new VerticalStackLayout { Spacing = 2d };
		Grid.SetColumn(durationStack, 0);
		var durationCaption = new Label { Text = "Duration" };
		durationCaption.SetValue(VisualElement.StyleProperty, LookupStaticResource("Caption"));
		SetThemeResource(durationCaption, Label.TextColorProperty, "TextSecondary", "TextSecondaryDark");
		durationStack.Children.Add(durationCaption);
		var durationValue = new Label();
		durationValue.SetBinding(Label.TextProperty, "DurationFormatted");
		durationValue.SetValue(VisualElement.StyleProperty, LookupStaticResource("BodyMedium"));
		durationValue.FontAttributes = FontAttributes.Bold;
		SetThemeResource(durationValue, Label.TextColorProperty, "TextPrimary", "TextPrimaryDark");
		durationStack.Children.Add(durationValue);
		factsGrid.Children.Add(durationStack);

		var statusStack = new VerticalStackLayout { Spacing = 2d };
		Grid.SetColumn(statusStack, 1);
		var statusCaption = new Label { Text = "Status" };
		statusCaption.SetValue(VisualElement.StyleProperty, LookupStaticResource("Caption"));
		SetThemeResource(statusCaption, Label.TextColorProperty, "TextSecondary", "TextSecondaryDark");
		statusStack.Children.Add(statusCaption);
		var statusValue = new Label();
		statusValue.SetBinding(Label.TextProperty, "DispositionText");
		statusValue.SetValue(VisualElement.StyleProperty, LookupStaticResource("BodyMedium"));
		statusValue.FontAttributes = FontAttributes.Bold;
		SetThemeResource(statusValue, Label.TextColorProperty, "TextPrimary", "TextPrimaryDark");
		statusStack.Children.Add(statusValue);
		factsGrid.Children.Add(statusStack);

		dataStack.Children.Add(factsGrid);

		// Recording
		var recordingPlayer = new AudioPlayerView();
		recordingPlayer.SetBinding(AudioPlayerView.PlayerProperty, "Player");
		recordingPlayer.SetValue(AudioPlayerView.TitleProperty, "Recording");
		recordingPlayer.SetValue(AudioPlayerView.ShowSpeedControlProperty, true);
		recordingPlayer.SetValue(AudioPlayerView.ShowSpeakerControlProperty, true);
		recordingPlayer.SetValue(AudioPlayerView.ShowDownloadControlProperty, true);
		recordingPlayer.SetBinding(AudioPlayerView.DownloadCommandProperty, "DownloadRecordingCommand");
		recordingPlayer.SetBinding(VisualElement.IsVisibleProperty, "HasRecording");
		dataStack.Children.Add(recordingPlayer);

		// Transcript summary
		var transcriptCard = new Card();
		transcriptCard.SetValue(Card.TitleProperty, "Transcript Summary");
		transcriptCard.SetBinding(VisualElement.IsVisibleProperty, "HasTranscript");

		var transcriptStack = new VerticalStackLayout();
		transcriptStack.SetValue(StackBase.SpacingProperty, LookupStaticResource("SpacingM"));

		var summaryLabel = new Label
		{
			LineBreakMode = LineBreakMode.WordWrap,
			MaxLines = 5
		};
		summaryLabel.SetBinding(Label.TextProperty, "CallDetail.TranscriptSummary");
		summaryLabel.SetValue(VisualElement.StyleProperty, LookupStaticResource("BodyMedium"));
		SetThemeResource(summaryLabel, Label.TextColorProperty, "TextPrimary", "TextPrimaryDark");
		transcriptStack.Children.Add(summaryLabel);

		var sentimentGrid = new Grid
		{
			ColumnDefinitions =
			{
				new ColumnDefinition(GridLength.Auto),
				new ColumnDefinition(GridLength.Star)
			},
			Margin = new Thickness(0d, 4d, 0d, 0d)
		};
		sentimentGrid.SetValue(Grid.ColumnSpacingProperty, LookupStaticResource("SpacingM"));
		sentimentGrid.SetBinding(VisualElement.IsVisibleProperty,
			new Binding("CallDetail.Sentiment", converter: (IValueConverter)LookupStaticResource("IsNotNullConverter")));

		var sentimentCaption = new Label
		{
			Text = "Sentiment:",
			VerticalOptions = LayoutOptions.Center
		};
		Grid.SetColumn(sentimentCaption, 0);
		sentimentCaption.SetValue(VisualElement.StyleProperty, LookupStaticResource("Caption"));
		SetThemeResource(sentimentCaption, Label.TextColorProperty, "TextSecondary", "TextSecondaryDark");
		sentimentGrid.Children.Add(sentimentCaption);

		var sentimentValue = new Label { VerticalOptions = LayoutOptions.Center };
		Grid.SetColumn(sentimentValue, 1);
		sentimentValue.SetBinding(Label.TextProperty, "CallDetail.Sentiment");
		sentimentValue.SetValue(VisualElement.StyleProperty, LookupStaticResource("Caption"));
		sentimentValue.FontAttributes = FontAttributes.Bold;
		SetThemeResource(sentimentValue, Label.TextColorProperty, "AccentPrimary", "AccentPrimaryDark");
		sentimentGrid.Children.Add(sentimentValue);

		transcriptStack.Children.Add(sentimentGrid);

		var fullTranscriptButton = new PillButton();
		fullTranscriptButton.SetValue(PillButton.TextProperty, "View Full Transcript");
		fullTranscriptButton.SetValue(PillButton.KindProperty, PillButtonKind.Primary);
		fullTranscriptButton.SetBinding(PillButton.CommandProperty, "ViewFullTranscriptCommand");
		fullTranscriptButton.SetValue(View.MarginProperty, new Thickness(0d, 8d, 0d, 0d));
		transcriptStack.Children.Add(fullTranscriptButton);

		transcriptCard.SetValue(ContentView.ContentProperty, transcriptStack);
		dataStack.Children.Add(transcriptCard);

		// Actions
		var addToAddressBookButton = new PillButton();
		addToAddressBookButton.SetBinding(PillButton.TextProperty, Translate("CallHistory_AddToAddressBook"));
		addToAddressBookButton.SetValue(PillButton.KindProperty, PillButtonKind.Primary);
		addToAddressBookButton.SetValue(PillButton.IconSourceProperty, Icon("icon_add_white"));
		addToAddressBookButton.SetBinding(PillButton.CommandProperty, "AddToAddressBookCommand");
		addToAddressBookButton.SetBinding(VisualElement.IsVisibleProperty, "CanAddContact");
		addToAddressBookButton.SetValue(View.MarginProperty, new Thickness(0d, 8d, 0d, 0d));
		dataStack.Children.Add(addToAddressBookButton);

		var callBackButton = new PillButton();
		callBackButton.SetValue(PillButton.TextProperty, "Call Back");
		callBackButton.SetValue(PillButton.KindProperty, PillButtonKind.Success);
		callBackButton.SetValue(PillButton.IconSourceProperty, Icon("icon_call_white"));
		callBackButton.SetBinding(PillButton.CommandProperty, "CallBackCommand");
		callBackButton.SetValue(View.MarginProperty, new Thickness(0d, 8d, 0d, 24d));
		dataStack.Children.Add(callBackButton);

		pageStack.Children.Add(dataStack);

		var scrollView = new ScrollView { Content = pageStack };
		Content = scrollView;
	}

	private object LookupStaticResource(string key)
	{
		if (Resources.TryGetValue(key, out var value)
			|| (Application.Current?.Resources.TryGetValue(key, out value) ?? false))
		{
			return value;
		}

		throw new KeyNotFoundException($"Static resource '{key}' was not found.");
	}

	private void SetThemeResource(BindableObject target, BindableProperty property, string lightKey, string darkKey)
	{
		target.SetAppTheme(property, LookupStaticResource(lightKey), LookupStaticResource(darkKey));
	}

	private static BindingBase Translate(string key)
	{
		return ((IMarkupExtension<BindingBase>)new TranslateExtension { Key = key }).ProvideValue(null);
	}

	private static ImageSource Icon(string name)
	{
		return ((IMarkupExtension<ImageSource>)new IconExtension { Name = name }).ProvideValue(null);
	}
}
