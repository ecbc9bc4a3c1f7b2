/*
 * Builds the audio picker page's interface in code. A four-button tab bar sits on top, and four
 * panels (Library, Upload, Generate, Record) are stacked in one grid cell below it. Only Library
 * starts visible. Controls bind by property path to the page's binding context, and
 * theme-dependent colours come from ThemeResource. SelectTab switches the visible panel and
 * restyles the tab buttons.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Controls.Xaml.Internals;
using Softphone.Mobile.Core.Controls;
using Softphone.Mobile.Core.ViewModels;
using Softphone.Mobile.Core.Resources;

namespace Softphone.Mobile.Core.Views;

public partial class AudioPickerPage : ContentPage
{
    private Button LibraryTabButton;
    private Button UploadTabButton;
    private Button GenerateTabButton;
    private Button RecordTabButton;
    private Grid TabContent;
    private Grid LibraryTab;
    private ScrollView UploadTab;
    private ScrollView GenerateTab;
    private FormPicker VoicePicker;
    private ScrollView RecordTab;

    /// <summary>
    /// MemberNotNull lets nullable analysis treat the ten fields as set once this returns.
    /// SelectTab dereferences them, so this must run first.
    /// </summary>
    [MemberNotNull(nameof(LibraryTabButton), nameof(UploadTabButton), nameof(GenerateTabButton), nameof(RecordTabButton),
        nameof(TabContent), nameof(LibraryTab), nameof(UploadTab), nameof(GenerateTab), nameof(VoicePicker), nameof(RecordTab))]
    private void InitializeComponent()
    {
        this.SetBinding(TitleProperty, "Title");

        var activeStyle = new Style(typeof(Button));
        var activeBackground = new Setter { Property = VisualElement.BackgroundColorProperty };
        activeBackground.Value = ThemeResource(activeBackground, VisualElement.BackgroundColorProperty, "AccentPrimary", "AccentPrimaryDark");
        activeStyle.Setters.Add(activeBackground);
        activeStyle.Setters.Add(new Setter { Property = Button.TextColorProperty, Value = new DynamicResource("AccentOnPrimary") });
        activeStyle.Setters.Add(new Setter { Property = Button.FontFamilyProperty, Value = "OpenSansSemibold" });
        activeStyle.Setters.Add(new Setter { Property = Button.CornerRadiusProperty, Value = 8 });
        activeStyle.Setters.Add(new Setter { Property = Button.PaddingProperty, Value = new Thickness(8, 6) });
        activeStyle.Setters.Add(new Setter { Property = VisualElement.HeightRequestProperty, Value = 36d });
        activeStyle.Setters.Add(new Setter { Property = VisualElement.MinimumHeightRequestProperty, Value = 36d });
        Resources.Add("TabButtonActive", activeStyle);

        var inactiveStyle = new Style(typeof(Button)) { BasedOn = activeStyle };
        inactiveStyle.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Colors.Transparent });
        var inactiveText = new Setter { Property = Button.TextColorProperty };
        inactiveText.Value = ThemeResource(inactiveText, Button.TextColorProperty, "TextSecondary", "TextSecondaryDark");
        inactiveStyle.Setters.Add(inactiveText);
        var inactiveBorder = new Setter { Property = Button.BorderColorProperty };
        inactiveBorder.Value = ThemeResource(inactiveBorder, Button.BorderColorProperty, "BorderSubtle", "BorderSubtleDark");
        inactiveStyle.Setters.Add(inactiveBorder);
        inactiveStyle.Setters.Add(new Setter { Property = Button.BorderWidthProperty, Value = 1d });
        Resources.Add("TabButtonInactive", inactiveStyle);

        var titleLabel = new Label
        {
            FontFamily = "OpenSansSemibold",
            FontSize = 18,
            VerticalOptions = LayoutOptions.Center,
            Padding = new Thickness(0)
        };
        titleLabel.SetBinding(Label.TextProperty, "Title");
        titleLabel.SetBinding(Label.TextColorProperty, ThemeResource(titleLabel, Label.TextColorProperty, "AccentPrimary", "TextPrimaryDark"));
        Shell.SetTitleView(this, titleLabel);

        var rootGrid = new Grid
        {
            RowDefinitions = { new RowDefinition(GridLength.Auto), new RowDefinition(GridLength.Star) }
        };

        var tabBar = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Star)
            },
            Padding = new Thickness(8),
            ColumnSpacing = 8
        };
        tabBar.SetBinding(VisualElement.BackgroundColorProperty, ThemeResource(tabBar, VisualElement.BackgroundColorProperty, "SurfacePrimary", "SurfacePrimaryDark"));

        LibraryTabButton = new Button { Text = "Library", Style = activeStyle };
        LibraryTabButton.Clicked += OnLibraryTabClicked;
        tabBar.Add(LibraryTabButton, 0, 0);

        UploadTabButton = new Button { Text = "Upload", Style = inactiveStyle };
        UploadTabButton.Clicked += OnUploadTabClicked;
        tabBar.Add(UploadTabButton, 1, 0);

        GenerateTabButton = new Button { Text = "Generate", Style = inactiveStyle };
        GenerateTabButton.Clicked += OnGenerateTabClicked;
        tabBar.Add(GenerateTabButton, 2, 0);

        RecordTabButton = new Button { Text = "Record", Style = inactiveStyle };
        RecordTabButton.Clicked += OnRecordTabClicked;
        tabBar.Add(RecordTabButton, 3, 0);

        rootGrid.Add(tabBar, 0, 0);

        TabContent = new Grid();

        LibraryTab = new Grid
        {
            RowDefinitions = { new RowDefinition(GridLength.Auto), new RowDefinition(GridLength.Star) }
        };

        var player = new AudioPlayerView { Margin = new Thickness(16, 8, 16, 0) };
        player.SetBinding(AudioPlayerView.PlayerProperty, "Player");
        player.SetValue(AudioPlayerView.TitleProperty, "Now playing");
        player.SetBinding(AudioPlayerView.SubtitleProperty, "CurrentlyPlayingAudio.Name");
        player.SetValue(AudioPlayerView.ShowSpeedControlProperty, true);
        player.SetValue(AudioPlayerView.ShowSpeakerControlProperty, true);
        player.SetBinding(VisualElement.IsVisibleProperty,
            new Binding("CurrentlyPlayingAudio", converter: (IValueConverter)FindResource("IsNotNullConverter")));
        LibraryTab.Add(player, 0, 0);

        var libraryList = new CollectionView
        {
            SelectionMode = SelectionMode.None,
            Margin = new Thickness(0, 8, 0, 0),
            ItemTemplate = CreateAudioItemTemplate()
        };
        libraryList.SetBinding(ItemsView.ItemsSourceProperty, "AudioLibrary");
        LibraryTab.Add(libraryList, 0, 1);

        var libraryLoading = new ActivityIndicator
        {
            VerticalOptions = LayoutOptions.Start,
            HorizontalOptions = LayoutOptions.Center,
            Margin = new Thickness(0, 16, 0, 0)
        };
        libraryLoading.SetBinding(ActivityIndicator.IsRunningProperty, "IsLoadingLibrary");
        LibraryTab.Add(libraryLoading, 0, 1);

        TabContent.Add(LibraryTab);

        var uploadStack = new VerticalStackLayout
        {
            Padding = new Thickness(16),
            Spacing = (double)FindResource("SpacingL")
        };

        var uploadFields = new VerticalStackLayout { Spacing = (double)FindResource("SpacingL") };
        var uploadName = new FormField();
        uploadName.SetValue(FormField.LabelProperty, "Audio name");
        uploadName.SetBinding(FormField.TextProperty, "UploadName");
        uploadName.SetValue(FormField.PlaceholderProperty, "e.g. Main greeting");
        uploadFields.Add(uploadName);

        var uploadCard = new Card { Content = uploadFields };
        uploadCard.SetValue(Card.TitleProperty, "Upload Audio File");
        uploadStack.Add(uploadCard);

        var uploadButton = new PillButton();
        uploadButton.SetValue(PillButton.TextProperty, "Select File and Upload");
        uploadButton.SetValue(PillButton.KindProperty, PillButtonKind.Primary);
        uploadButton.SetBinding(PillButton.CommandProperty, "UploadAudioCommand");
        uploadStack.Add(uploadButton);

        var uploading = new ActivityIndicator();
        uploading.SetBinding(ActivityIndicator.IsRunningProperty, "IsUploading");
        uploadStack.Add(uploading);

        UploadTab = new ScrollView { IsVisible = false, Content = uploadStack };
        TabContent.Add(UploadTab);

        var generateStack = new VerticalStackLayout
        {
            Padding = new Thickness(16),
            Spacing = (double)FindResource("SpacingL")
        };

        var generateFields = new VerticalStackLayout { Spacing = (double)FindResource("SpacingL") };

        var generateName = new FormField();
        generateName.SetValue(FormField.LabelProperty, "Audio name");
        generateName.SetBinding(FormField.TextProperty, "GenerateName");
        generateName.SetValue(FormField.PlaceholderProperty, "e.g. Main greeting");
        generateFields.Add(generateName);

        var scriptStack = new VerticalStackLayout { Spacing = (double)FindResource("SpacingXS") };
        var scriptEditor = new FormEditor();
        scriptEditor.SetValue(FormEditor.LabelProperty, "Script to generate");
        scriptEditor.SetBinding(FormEditor.TextProperty, "GenerateScript");
        scriptEditor.SetValue(FormEditor.PlaceholderProperty, "Type the message you'd like the voice to read");
        scriptEditor.SetValue(FormEditor.MaxLengthProperty, 3000);
        scriptEditor.SetValue(FormEditor.MinHeightProperty, 140d);
        scriptStack.Add(scriptEditor);
        scriptStack.Add(new Label
        {
            Style = (Style)FindResource("Caption"),
            Text = "Max 3000 characters."
        });
        generateFields.Add(scriptStack);

        VoicePicker = new FormPicker();
        VoicePicker.SetValue(FormPicker.LabelProperty, "Voice");
        VoicePicker.SetBinding(FormPicker.ItemsSourceProperty, "Voices");
        VoicePicker.SetBinding(FormPicker.SelectedItemProperty, "SelectedVoice");
        VoicePicker.ItemDisplayBinding = new Binding("DisplayName");
        generateFields.Add(VoicePicker);

        var generateCard = new Card { Content = generateFields };
        generateCard.SetValue(Card.TitleProperty, "Generate AI Audio");
        generateStack.Add(generateCard);

        var previewButton = new PillButton();
        previewButton.SetValue(PillButton.TextProperty, "Preview voice");
        previewButton.SetValue(PillButton.KindProperty, PillButtonKind.Secondary);
        previewButton.SetBinding(PillButton.CommandProperty, "PreviewAudioCommand");
        generateStack.Add(previewButton);

        var generateButton = new PillButton();
        generateButton.SetValue(PillButton.TextProperty, "Generate and save");
        generateButton.SetValue(PillButton.KindProperty, PillButtonKind.Primary);
        generateButton.SetBinding(PillButton.CommandProperty, "GenerateAudioCommand");
        generateStack.Add(generateButton);

        var generating = new ActivityIndicator();
        generating.SetBinding(ActivityIndicator.IsRunningProperty, "IsGenerating");
        generateStack.Add(generating);

        GenerateTab = new ScrollView { IsVisible = false, Content = generateStack };
        TabContent.Add(GenerateTab);

        var recordStack = new VerticalStackLayout
        {
            Padding = new Thickness(16),
            Spacing = 16,
            VerticalOptions = LayoutOptions.Center
        };

        var recordTitle = new Label
        {
            Text = "Record Audio",
            Style = (Style)FindResource("TitleMedium"),
            HorizontalOptions = LayoutOptions.Center
        };
        recordTitle.SetBinding(Label.TextColorProperty, ThemeResource(recordTitle, Label.TextColorProperty, "AccentPrimary", "TextPrimaryDark"));
        recordStack.Add(recordTitle);

        var durationLabel = new Label
        {
            Style = (Style)FindResource("DisplayXLarge"),
            HorizontalOptions = LayoutOptions.Center
        };
        durationLabel.SetBinding(Label.TextProperty, "RecordedDuration");
        recordStack.Add(durationLabel);

        var recordButton = new Button
        {
            HeightRequest = 60,
            WidthRequest = 200,
            CornerRadius = 30,
            HorizontalOptions = LayoutOptions.Center
        };
        recordButton.SetBinding(Button.TextProperty, "RecordButtonText");
        recordButton.SetBinding(Button.CommandProperty, "RecordAudioCommand");
        recordButton.SetBinding(VisualElement.BackgroundColorProperty, "RecordButtonColor");
        recordStack.Add(recordButton);

        var recordedStack = new VerticalStackLayout
        {
            Spacing = (double)FindResource("SpacingL"),
            Margin = new Thickness(0, 20, 0, 0)
        };
        recordedStack.SetBinding(VisualElement.IsVisibleProperty, "HasRecordedAudio");

        var completeLabel = new Label
        {
            Text = "Recording Complete",
            Style = (Style)FindResource("TitleSmall"),
            HorizontalOptions = LayoutOptions.Center
        };
        completeLabel.SetBinding(Label.TextColorProperty, ThemeResource(completeLabel, Label.TextColorProperty, "AccentPrimary", "TextPrimaryDark"));
        recordedStack.Add(completeLabel);

        var playButton = new PillButton();
        playButton.SetValue(PillButton.TextProperty, "Play Preview");
        playButton.SetValue(PillButton.KindProperty, PillButtonKind.Secondary);
        playButton.SetValue(PillButton.IconSourceProperty, (ImageSource)"icon_play");
        playButton.SetBinding(PillButton.CommandProperty, "PlayRecordedAudioCommand");
        recordedStack.Add(playButton);

        var recordingName = new FormField();
        recordingName.SetValue(FormField.LabelProperty, "Recording name");
        recordingName.SetBinding(FormField.TextProperty, "RecordingName");
        recordingName.SetValue(FormField.PlaceholderProperty, "Enter name for this recording");
        recordedStack.Add(recordingName);

        var saveButton = new PillButton();
        saveButton.SetValue(PillButton.TextProperty, "Save Recording");
        saveButton.SetValue(PillButton.KindProperty, PillButtonKind.Primary);
        saveButton.SetBinding(PillButton.CommandProperty, "SaveRecordingCommand");
        saveButton.SetBinding(VisualElement.IsEnabledProperty, "CanSaveRecording");
        recordedStack.Add(saveButton);

        var saving = new ActivityIndicator();
        saving.SetBinding(ActivityIndicator.IsRunningProperty, "IsSavingRecording");
        recordedStack.Add(saving);

        recordStack.Add(recordedStack);

        RecordTab = new ScrollView { IsVisible = false, Content = recordStack };
        TabContent.Add(RecordTab);

        rootGrid.Add(TabContent, 0, 1);

        Content = rootGrid;
    }

    /// <summary>
    /// Checks the page's own resources first, then the application's. The application indexer
    /// throws if the key is in neither.
    /// </summary>
    private object FindResource(string key) =>
        Resources.TryGetValue(key, out var value) ? value : Application.Current!.Resources[key];

    /// <summary>
    /// Wraps the light and dark resource keys in an AppThemeBinding. The value target provider
    /// tells the extension which object and property it serves, so the returned binding follows
    /// theme changes.
    /// </summary>
    private static BindingBase ThemeResource(object target, BindableProperty property, string lightKey, string darkKey)
    {
        var themeBinding = new AppThemeBindingExtension
        {
            Light = new DynamicResource(lightKey),
            Dark = new DynamicResource(darkKey)
        };
        var services = new XamlServiceProvider();
        services.Add(typeof(IProvideValueTarget), new ValueTargetProvider(target, property));
        return ((IMarkupExtension<BindingBase>)themeBinding).ProvideValue(services);
    }

    /// <summary>
    /// For example, "Upload" shows only UploadTab and styles only UploadTabButton active. Every
    /// button is reset first so the previously active one is cleared. Any other name hides all
    /// panels.
    /// </summary>
    private void SelectTab(string tabName)
    {
        LibraryTab.IsVisible = tabName == "Library";
        UploadTab.IsVisible = tabName == "Upload";
        GenerateTab.IsVisible = tabName == "Generate";
        RecordTab.IsVisible = tabName == "Record";
        
        LibraryTabButton.Style = (Style)Resources["TabButtonInactive"];
        UploadTabButton.Style = (Style)Resources["TabButtonInactive"];
        GenerateTabButton.Style = (Style)Resources["TabButtonInactive"];
        RecordTabButton.Style = (Style)Resources["TabButtonInactive"];
        
        switch (tabName)
        {
            case "Library":
                LibraryTabButton.Style = (Style)Resources["TabButtonActive"];
                break;
            case "Upload":
                UploadTabButton.Style = (Style)Resources["TabButtonActive"];
                break;
            case "Generate":
                GenerateTabButton.Style = (Style)Resources["TabButtonActive"];
                break;
            case "Record":
                RecordTabButton.Style = (Style)Resources["TabButtonActive"];
                break;
        }
    }
}
