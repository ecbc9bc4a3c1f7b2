/*
 * Drives a voicemail screen. It loads enabled SIP accounts, voicemail boxes and voicemail items
 * through the voicemail and account services, and merges the items into a bound list sorted newest
 * first. OnAppearing attaches the service and player events, then loads accounts, off-net MWI
 * cards, boxes and voicemails in that order; OnDisappearing stops playback and detaches them
 * again. Changing SelectedAccount or SelectedVoicemailBox starts a reload, and player events keep
 * the playback fields current on the main thread. Item actions (read toggle, delete, callback,
 * download) address the service by each item's ExtensionId and then recompute the counts on the
 * main thread.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using Microsoft.Extensions.Logging;
using Softphone.Shared.Models;
using Softphone.Shared.Models.Api;
using Softphone.Shared.Services.Interfaces;
using Softphone.Shared.Services;
using DataModels;
using CommunityToolkit.Mvvm.ComponentModel;

namespace Softphone.Mobile.Core.ViewModels.Voicemail;

public class VoicemailViewModel : BaseViewModel
{
    private readonly IVoicemailService _voicemailService;
    private readonly ISipAccountService _sipAccountService;
    /// <summary>
    /// Shared player used for every item. Its events are attached in SubscribeEvents, and its
    /// CurrentVoicemail decides whether PlayPauseAsync must load audio again before resuming.
    /// </summary>
    private readonly MediaPlaybackService _audioPlayer;
    private readonly CallLifecycleService _callLifecycleService;
    /// <summary>
    /// Lets the constructor and every OnAppearing call SubscribeEvents without attaching handlers
    /// twice, and makes UnsubscribeEvents a no-op when nothing is attached.
    /// </summary>
    private bool _eventsSubscribed;

    /// <summary>
    /// Static, so one provider serves all instances; while it is unset, every localized text falls
    /// back to its key.
    /// </summary>
    public static Func<string, string>? LocalizationProvider { get; set; }

    /// <summary>
    /// Returns the provider's text for the key, or the key itself when no provider is set, when the
    /// provider returns null or empty, or when it throws. Example: a provider returning an empty
    /// string for "Dial_AllAccounts" yields "Dial_AllAccounts".
    /// </summary>
    internal static string GetLocalizedString(string key)
    {
        if (LocalizationProvider != null)
        {
            try
            {
                var result = LocalizationProvider(key);
                return !string.IsNullOrEmpty(result) ? result : key;
            }
            catch
            {
                return key;
            }
        }
        return key;
    }

    /// <summary>
    /// Kept sorted by RecordedAt, newest first. LoadVoicemailsAsync updates this collection in
    /// place rather than replacing it, so existing item view models, including CurrentlyPlaying,
    /// remain the same instances across reloads.
    /// </summary>
    private ObservableCollection<VoicemailItemViewModel> _voicemailItems;
    public ObservableCollection<VoicemailItemViewModel> VoicemailItems
    {
        get => _voicemailItems;
        set => SetProperty(ref _voicemailItems, value);
    }

    private ObservableCollection<VoicemailBoxDto> _voicemailBoxes;
    public ObservableCollection<VoicemailBoxDto> VoicemailBoxes
    {
        get => _voicemailBoxes;
        set => SetProperty(ref _voicemailBoxes, value);
    }

    private ObservableCollection<SipAccount> _accounts;
    public ObservableCollection<SipAccount> Accounts
    {
        get => _accounts;
        set => SetProperty(ref _accounts, value);
    }

    /// <summary>
    /// Holds one card per account that is enabled and whose IsOnNet equals false; any other
    /// combination removes or withholds the card.
    /// </summary>
    private ObservableCollection<MwiCardViewModel> _offNetMwiCards;
    public ObservableCollection<MwiCardViewModel> OffNetMwiCards
    {
        get => _offNetMwiCards;
        set => SetProperty(ref _offNetMwiCards, value);
    }

    private bool _hasOffNetMwi;
    public bool HasOffNetMwi
    {
        get => _hasOffNetMwi;
        set => SetProperty(ref _hasOffNetMwi, value);
    }

    public ICommand DialVoicemailCommand { get; private set; }

    public ICommand AcknowledgeMwiCommand { get; private set; }

    private SipAccount? _selectedAccount;
    public SipAccount? SelectedAccount
    {
        get => _selectedAccount;
        set
        {
            if (SetProperty(ref _selectedAccount, value))
            {
                // SelectedAccountDisplayName is computed from the selection, so it needs its own
                // notification.
                OnPropertyChanged(nameof(SelectedAccountDisplayName));
                _logger.LogInformation("Selected account changed to {AccountName}, reloading voicemails", value?.AccountName ?? GetLocalizedString("Dial_AllAccounts"));
                // Every time the selection changes, a full reload starts. LoadAccountsAsync resets
                // the selection to null without going through this setter, so that reset starts
                // no reload of its own.
                MainThread.BeginInvokeOnMainThread(async () => await LoadVoicemailsAsync());
            }
        }
    }

    /// <summary>
    /// A null selection means all accounts, so the localized all-accounts label is shown.
    /// </summary>
    public string SelectedAccountDisplayName => SelectedAccount?.AccountName ?? GetLocalizedString("Dial_AllAccounts");

    private bool _isAccountSelectorVisible;
    public bool IsAccountSelectorVisible
    {
        get => _isAccountSelectorVisible;
        set => SetProperty(ref _isAccountSelectorVisible, value);
    }

    public ICommand ShowAccountSelectorCommand { get; }

    private VoicemailBoxDto? _selectedVoicemailBox;
    public VoicemailBoxDto? SelectedVoicemailBox
    {
        get => _selectedVoicemailBox;
        set 
        {
            if (SetProperty(ref _selectedVoicemailBox, value))
            {
                // The reload runs on a pool thread, which is workable because LoadVoicemailsAsync
                // applies its collection changes through the main thread itself.
                _ = Task.Run(async () => await LoadVoicemailsAsync());
            }
        }
    }

    private bool _isRefreshing;
    public bool IsRefreshing
    {
        get => _isRefreshing;
        set => SetProperty(ref _isRefreshing, value);
    }

    private bool _hasVoicemails;
    public bool HasVoicemails
    {
        get => _hasVoicemails;
        set => SetProperty(ref _hasVoicemails, value);
    }

    private int _unreadCount;
    public int UnreadCount
    {
        get => _unreadCount;
        // UnreadCountText is derived from the count, so it is notified on every set, even when
        // SetProperty reports no change.
        set { SetProperty(ref _unreadCount, value); OnPropertyChanged(nameof(UnreadCountText)); }
    }

    private VoicemailItemViewModel? _currentlyPlaying;
    public VoicemailItemViewModel? CurrentlyPlaying
    {
        get => _currentlyPlaying;
        set => SetProperty(ref _currentlyPlaying, value);
    }

    private double _playbackProgress;
    public double PlaybackProgress
    {
        get => _playbackProgress;
        set => SetProperty(ref _playbackProgress, value);
    }

    private string _playbackPosition = "0:00";
    public string PlaybackPosition
    {
        get => _playbackPosition;
        set => SetProperty(ref _playbackPosition, value);
    }

    private string _playbackDuration = "0:00";
    public string PlaybackDuration
    {
        get => _playbackDuration;
        set => SetProperty(ref _playbackDuration, value);
    }

    private string _playbackSpeed = "1.0x";
    public string PlaybackSpeed
    {
        get => _playbackSpeed;
        set => SetProperty(ref _playbackSpeed, value);
    }

    private bool _isPlaying;
    public bool IsPlaying
    {
        get => _isPlaying;
        set => SetProperty(ref _isPlaying, value);
    }

    private bool _isSpeakerOn = true;
    public bool IsSpeakerOn
    {
        get => _isSpeakerOn;
        set => SetProperty(ref _isSpeakerOn, value);
    }

    private string _emptyStateMessage = "No voicemail messages";
    public string EmptyStateMessage
    {
        get => _emptyStateMessage;
        set => SetProperty(ref _emptyStateMessage, value);
    }

    /// <summary>
    /// Empty when nothing is unread, so a bound label shows nothing. Otherwise the count is passed
    /// as the single argument to the localized format string.
    /// </summary>
    public string UnreadCountText => UnreadCount > 0 
        ? string.Format(GetLocalizedString("Voicemail_UnreadCount"), UnreadCount) 
        : string.Empty;

    public ICommand RefreshCommand { get; }
    public ICommand PlayPauseCommand { get; }
    public ICommand MarkAsReadCommand { get; }
    public ICommand DeleteVoicemailCommand { get; }
    public ICommand CallBackCommand { get; }
    public ICommand SkipForwardCommand { get; }
    public ICommand SkipBackwardCommand { get; }
    public ICommand ChangeSpeedCommand { get; }
    public ICommand ToggleSpeakerCommand { get; }
    public ICommand DownloadCommand { get; }

    public VoicemailViewModel(
        ILogger<VoicemailViewModel> logger,
        IVoicemailService voicemailService,
        ISipAccountService sipAccountService,
        MediaPlaybackService audioPlayer,
        CallLifecycleService callLifecycleService)
        : base(logger)
    {
        _voicemailService = voicemailService;
        _sipAccountService = sipAccountService;
        _audioPlayer = audioPlayer;
        _callLifecycleService = callLifecycleService;

        Title = "Voicemail";

        RefreshCommand = new Command(async () => await RefreshAsync());
        PlayPauseCommand = new Command<VoicemailItemViewModel>(async (vm) => await PlayPauseAsync(vm));
        MarkAsReadCommand = new Command<VoicemailItemViewModel>(async (vm) => await ToggleReadStatusAsync(vm));
        DeleteVoicemailCommand = new Command<VoicemailItemViewModel>(async (vm) => await DeleteVoicemailAsync(vm));
        CallBackCommand = new Command<VoicemailItemViewModel>(async (vm) => await CallBackAsync(vm));
        // Each skip moves the player by 15 seconds. The position text is not set here; it follows
        // through OnPlaybackProgressChanged.
        SkipForwardCommand = new Command(async () => await _audioPlayer.SkipForwardAsync(TimeSpan.FromSeconds(15)));
        SkipBackwardCommand = new Command(async () => await _audioPlayer.SkipBackwardAsync(TimeSpan.FromSeconds(15)));
        ChangeSpeedCommand = new Command(async () => await ChangePlaybackSpeedAsync());
        ToggleSpeakerCommand = new Command(ToggleSpeaker);
        DownloadCommand = new Command(async () => await DownloadCurrentVoicemailAsync());
        // The selector opens only when at least one enabled account has been loaded.
        ShowAccountSelectorCommand = new Command(() => { if (Accounts.Count > 0) IsAccountSelectorVisible = true; });

        VoicemailItems = new ObservableCollection<VoicemailItemViewModel>();
        VoicemailBoxes = new ObservableCollection<VoicemailBoxDto>();
        Accounts = new ObservableCollection<SipAccount>();
        OffNetMwiCards = new ObservableCollection<MwiCardViewModel>();

        // Both target methods return early on a null card, so firing either command without a
        // parameter does nothing.
        DialVoicemailCommand = new Command<MwiCardViewModel>(async (card) => await DialVoicemailAsync(card!));
        AcknowledgeMwiCommand = new Command<MwiCardViewModel>(async (card) => await AcknowledgeMwiAsync(card!));

        // Subscribe to events once at construction
        SubscribeEvents();
    }

    /// <summary>
    /// Attaches six handlers. Account updates feed the MWI cards, voicemail service events adjust
    /// the count and remove deleted items, and player events drive the playback fields.
    /// </summary>
    private void SubscribeEvents()
    {
        if (_eventsSubscribed) return;
        _sipAccountService.AccountUpdated += OnSipAccountUpdatedForCards;
        _voicemailService.UnreadCountChanged += OnUnreadCountChanged;
        _voicemailService.VoicemailDeleted += OnVoicemailDeleted;
        _audioPlayer.PlaybackStateChanged += OnPlaybackStateChanged;
        _audioPlayer.PlaybackProgressChanged += OnPlaybackProgressChanged;
        _audioPlayer.PlaybackCompleted += OnPlaybackCompleted;
        _eventsSubscribed = true;
    }

    /// <summary>
    /// Must detach exactly the handlers SubscribeEvents attached. Any handler left attached keeps
    /// this view model reachable from the service or player and keeps it receiving events after the
    /// page is gone.
    /// </summary>
    private void UnsubscribeEvents()
    {
        if (!_eventsSubscribed) return;
        _sipAccountService.AccountUpdated -= OnSipAccountUpdatedForCards;
        _voicemailService.UnreadCountChanged -= OnUnreadCountChanged;
        _voicemailService.VoicemailDeleted -= OnVoicemailDeleted;
        _audioPlayer.PlaybackStateChanged -= OnPlaybackStateChanged;
        _audioPlayer.PlaybackProgressChanged -= OnPlaybackProgressChanged;
        _audioPlayer.PlaybackCompleted -= OnPlaybackCompleted;
        _eventsSubscribed = false;
    }

    public MediaPlaybackService? Player => _audioPlayer;

    /// <summary>
    /// Re-attaches the events removed by OnDisappearing before loading. Accounts are requested
    /// first because LoadVoicemailsAsync reads Accounts to name each item and reads
    /// SelectedAccount, which LoadAccountsAsync clears, to choose its source.
    /// </summary>
    public override async void OnAppearing()
    {
        base.OnAppearing();

        SubscribeEvents();

        try
        {
            await LoadAccountsAsync();
            LoadOffNetMwiCards();
            await LoadVoicemailBoxesAsync();
            await LoadVoicemailsAsync();
        }
        catch (Exception ex)
        {
            // The method is async void, so its caller cannot observe a failure. Any exception that
            // escapes the loads is therefore logged and shown in an alert with its message, any
            // inner message and the exception type name.
            _logger.LogError(ex, "Error loading voicemail page");
            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                var errorMessage = $"Failed to load voicemail data.\n\n{ex.Message}";
                if (ex.InnerException != null)
                    errorMessage += $"\n\nDetails: {ex.InnerException.Message}";
                errorMessage += $"\n\nError Type: {ex.GetType().Name}";
                await Helpers.Ui.AlertAsync("Error Loading Voicemail", errorMessage, "OK");
            });
        }
    }

    /// <summary>
    /// Stops playback and resets the item and page playing flags and the progress, so the next
    /// visit starts with no active track. Events are detached last.
    /// </summary>
    public override void OnDisappearing()
    {
        base.OnDisappearing();

        _audioPlayer.StopAsync();

        if (CurrentlyPlaying != null)
        {
            CurrentlyPlaying.IsPlaying = false;
        }
        CurrentlyPlaying = null;
        IsPlaying = false;
        PlaybackProgress = 0;

        UnsubscribeEvents();
    }

    private void LoadOffNetMwiCards()
    {
        // Rebuilds every card from scratch on the main thread. The returned task is not awaited,
        // so OnAppearing goes on to the box load while this runs, and a failure here only logs a
        // warning.
        MainThread.InvokeOnMainThreadAsync(async () =>
        {
            try
            {
                var accounts = await _sipAccountService.GetAccountsAsync();
                var offNetAccounts = accounts.Where(a => a.IsEnabled && a.IsOnNet == false).ToList();

                OffNetMwiCards.Clear();
                foreach (var account in offNetAccounts)
                {
                    // NewCount is new minus acknowledged, floored at zero. For example, 5 new with
                    // 2 acknowledged gives 3, while 1 new with 4 acknowledged gives 0 instead of
                    // -3.
                    OffNetMwiCards.Add(new MwiCardViewModel(account.Id, _logger)
                    {
                        AccountName = account.AccountName,
                        NewCount = Math.Max(0, account.MwiNewCount - account.MwiAcknowledgedCount),
                        OldCount = account.MwiOldCount,
                        VoicemailShortcode = account.VoicemailShortcode,
                        LastNotifyAtUtc = account.MwiLastNotifyAtUtc
                    });
                }

                HasOffNetMwi = OffNetMwiCards.Any();
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Failed to load off-net MWI cards");
            }
        });
    }

    /// <summary>
    /// Updates a single card for one account change instead of reloading every card. The card is
    /// removed when the account leaves the enabled off-net state, added when it enters that state,
    /// and otherwise updated in place.
    /// </summary>
    private void OnSipAccountUpdatedForCards(object? sender, SipAccountEventArgs e)
    {
        MainThread.BeginInvokeOnMainThread(() =>
        {
            var existing = OffNetMwiCards.FirstOrDefault(c => c.AccountId == e.Account.Id);

            // This test is the negation of the filter in LoadOffNetMwiCards, so a card exists here
            // exactly when that method would have created one.
            if (e.Account.IsOnNet != false || !e.Account.IsEnabled)
            {
                // Account went on-net or was disabled — remove the off-net card
                if (existing != null)
                {
                    OffNetMwiCards.Remove(existing);
                    HasOffNetMwi = OffNetMwiCards.Any();
                }
                return;
            }

            // Account is off-net and enabled — this IS an off-net card update
            if (existing == null)
            {
                OffNetMwiCards.Add(new MwiCardViewModel(e.Account.Id, _logger)
                {
                    AccountName = e.Account.AccountName,
                    NewCount = Math.Max(0, e.Account.MwiNewCount - e.Account.MwiAcknowledgedCount),
                    OldCount = e.Account.MwiOldCount,
                    VoicemailShortcode = e.Account.VoicemailShortcode,
                    LastNotifyAtUtc = e.Account.MwiLastNotifyAtUtc
                });
                // A card was just added, so the flag can be set directly without counting.
                HasOffNetMwi = true;
            }
            else
            {
                existing.AccountName = e.Account.AccountName;
                existing.NewCount = Math.Max(0, e.Account.MwiNewCount - e.Account.MwiAcknowledgedCount);
                existing.OldCount = e.Account.MwiOldCount;
                existing.VoicemailShortcode = e.Account.VoicemailShortcode;
                existing.LastNotifyAtUtc = e.Account.MwiLastNotifyAtUtc;
                // After the fields change, the derived card properties such as CountsText,
                // HasNewMessages and HelpText are notified explicitly so bindings reread them.
                existing.NotifyPropertyChanged(nameof(existing.NewCount));
                existing.NotifyPropertyChanged(nameof(existing.OldCount));
                existing.NotifyPropertyChanged(nameof(existing.CountsText));
                existing.NotifyPropertyChanged(nameof(existing.HasNewMessages));
                existing.NotifyPropertyChanged(nameof(existing.HasShortcode));
                existing.NotifyPropertyChanged(nameof(existing.HelpText));
            }
        });
    }

    private async Task DialVoicemailAsync(MwiCardViewModel card)
    {
        // Without a shortcode there is nothing to dial, so the card is ignored.
        if (card == null || string.IsNullOrWhiteSpace(card.VoicemailShortcode)) return;

        await ExecuteAsync(async () =>
        {
            var callId = await _callLifecycleService.MakeCallAsync(card.VoicemailShortcode, card.AccountId);
            // MWI is acknowledged only when MakeCallAsync returns a non-empty call id, so a failed
            // dial does not acknowledge.
            if (!string.IsNullOrEmpty(callId))
            {
                await _sipAccountService.AcknowledgeMwiAsync(card.AccountId);
            }
        }, $"Dialing voicemail for {card.AccountName}", showLoading: true);
    }

    /// <summary>
    /// Acknowledges without dialing. Nothing on the card changes here; card counts are refreshed by
    /// OnSipAccountUpdatedForCards when an AccountUpdated event arrives.
    /// </summary>
    private async Task AcknowledgeMwiAsync(MwiCardViewModel card)
    {
        if (card == null) return;
        await _sipAccountService.AcknowledgeMwiAsync(card.AccountId);
    }

    /// <summary>
    /// Fills Accounts with enabled accounts only and returns the selection to all accounts.
    /// </summary>
    private async Task LoadAccountsAsync()
    {
        await ExecuteAsync(async () =>
        {
            var accounts = await _sipAccountService.GetAccountsAsync();
            MainThread.BeginInvokeOnMainThread(() =>
            {
                Accounts.Clear();
                foreach (var account in accounts.Where(a => a.IsEnabled))
                {
                    Accounts.Add(account);
                }
                // The setter is bypassed, so these two notifications are what tell bindings that
                // the selection and its label changed.
                _selectedAccount = null;
                OnPropertyChanged(nameof(SelectedAccount));
                OnPropertyChanged(nameof(SelectedAccountDisplayName));
            });
        }, "Loading accounts");
    }

    /// <summary>
    /// Flattens the boxes of every extension into one list in the dictionary's enumeration order.
    /// The extension key is dropped, so VoicemailBoxes does not record which extension owns a box.
    /// </summary>
    private async Task LoadVoicemailBoxesAsync()
    {
        await ExecuteAsync(async () =>
        {
            var allExtensionBoxes = await _voicemailService.GetVoicemailBoxesForAllExtensionsAsync();
            
            MainThread.BeginInvokeOnMainThread(() =>
            {
                VoicemailBoxes.Clear();
                foreach (var (extensionId, boxes) in allExtensionBoxes)
                {
                    foreach (var box in boxes)
                    {
                        VoicemailBoxes.Add(box);
                    }
                }
            });
        }, "Loading voicemail boxes");
    }

    private async Task LoadVoicemailsAsync()
    {
        // Fetching happens on the calling thread, and the bound collections are touched only
        // inside the main-thread callback. With no selection, every extension's boxes are read and
        // a box whose fetch fails is skipped. With a selection, only that extension's boxes are
        // read, and any failure sets an error message. The results are then merged into
        // VoicemailItems.
        await ExecuteAsync(async () =>
        {
        var allItems = new List<VoicemailItemDto>();
        // Track which extension each voicemail belongs to
        var voicemailToAccountMap = new Dictionary<Guid, (string AccountName, Guid ExtensionId)>();
        // Stays empty unless a specific reason for an empty list is found, and it is shown only
        // when the merged list ends up empty.
        string emptyStateMessage = string.Empty;

        if (SelectedAccount == null)
        {
            // Load from all registered extensions
            var allExtensionBoxes = await _voicemailService.GetVoicemailBoxesForAllExtensionsAsync();
            
            // Only proceed if we have registered extensions
            if (allExtensionBoxes.Any() && allExtensionBoxes.Any(kvp => kvp.Value.Any()))
            {
                foreach (var (extensionId, boxes) in allExtensionBoxes)
                {
                    // Accounts holds enabled accounts only, so an extension with no match there is
                    // labelled "Unknown".
                    var account = Accounts.FirstOrDefault(a => a.Id == extensionId);
                    var accountName = account?.AccountName ?? account?.AccountName ?? "Unknown";

                    foreach (var box in boxes)
                    {
                        try
                        {
                            // Asks for 50 items per box. A failing box is logged and skipped, so
                            // the other boxes and extensions still load.
                            var items = await _voicemailService.GetVoicemailItemsAsync(extensionId, box.VoicemailId, 50);
                            foreach (var item in items)
                            {
                                // Assigning by index rather than calling Add means an id returned
                                // twice keeps the last account and extension seen instead of
                                // throwing.
                                voicemailToAccountMap[item.Id] = (accountName, extensionId);
                            }
                            allItems.AddRange(items);
                        }
                        catch (Exception ex)
                        {
                            _logger.LogWarning(ex, "Failed to fetch voicemail items for box {BoxId} from extension {ExtensionId}", box.VoicemailId, extensionId);
                        }
                    }
                }
            }
            else if (!allExtensionBoxes.Any())
            {
                // No registered extensions - show empty state
                _logger.LogInformation("No authenticated extensions found - no voicemail data available");
                // When extensions exist but none has a box, neither branch applies, the message
                // stays empty, and the empty state falls back to GetEmptyStateMessage.
                emptyStateMessage = "No authenticated extensions. Please register an extension first.";
            }
        }
        else
        {
            // Load from selected account only
            var extensionId = SelectedAccount.Id;
            // One try block covers the box list and every box. A single failure therefore skips
            // the remaining boxes for this account, while items from boxes already read stay in
            // allItems.
            try
            {
                var boxes = await _voicemailService.GetVoicemailBoxesAsync(extensionId);
                foreach (var box in boxes)
                {
                    var items = await _voicemailService.GetVoicemailItemsAsync(extensionId, box.VoicemailId, 50);
                    foreach (var item in items)
                    {
                        voicemailToAccountMap[item.Id] = (SelectedAccount.AccountName, extensionId);
                    }
                    allItems.AddRange(items);
                }
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Failed to fetch voicemail for extension {ExtensionId}", extensionId);
                emptyStateMessage = $"Failed to fetch voicemail for {SelectedAccount.AccountName}. Please check authentication.";
            }
        }

        // Sorting once here fixes the target order for the merge. Items with equal RecordedAt keep
        // their fetch order because OrderByDescending is stable.
        allItems = allItems.OrderByDescending(i => i.RecordedAt).ToList();

        MainThread.BeginInvokeOnMainThread(() =>
        {
            // Build a lookup of incoming items keyed by id, with their pre-computed AccountName and ExtensionId
            var incomingItems = new Dictionary<Guid, (VoicemailItemDto Item, string? AccountName, Guid ExtensionId)>();
            foreach (var item in allItems)
            {
                // A missing id leaves the default tuple, which gives a null name and Guid.Empty.
                // The action methods treat Guid.Empty as having no extension context and stop.
                voicemailToAccountMap.TryGetValue(item.Id, out var accountInfo);
                incomingItems[item.Id] = (item, accountInfo.AccountName, accountInfo.ExtensionId);
            }

            // 1. Remove VMs that no longer exist (iterate in reverse for safe removal)
            for (int i = VoicemailItems.Count - 1; i >= 0; i--)
            {
                if (!incomingItems.ContainsKey(VoicemailItems[i].Item.Id))
                {
                    VoicemailItems.RemoveAt(i);
                }
            }

            // 2. Build lookup of existing VM view models by ID
            var existingByIdMap = new Dictionary<Guid, VoicemailItemViewModel>();
            foreach (var vm in VoicemailItems)
            {
                existingByIdMap[vm.Item.Id] = vm;
            }

            // 3. Incremental update: for each incoming item at its sorted index, either update in-place or insert
            for (int i = 0; i < allItems.Count; i++)
            {
                // Example: the list holds [B, C] and the incoming order is [A, C, B]. At i=0, A is
                // new and is inserted, giving [A, B, C]. At i=1, C sits at 2 and is moved to 1,
                // giving [A, C, B]. At i=2, B is already in place. Step 1 left only view models
                // that have an incoming match, so the list ends in exactly the incoming order.
                var dto = allItems[i];

                if (existingByIdMap.TryGetValue(dto.Id, out var existingViewModel))
                {
                    // Item already exists: just update its state
                    if (existingViewModel.Item.IsRead != dto.IsRead)
                    {
                        existingViewModel.Item.IsRead = dto.IsRead;
                        // IsUnread is derived from the DTO flag, so it is notified by hand after
                        // the flag changes.
                        existingViewModel.NotifyPropertyChanged(nameof(VoicemailItemViewModel.IsUnread));
                    }

                    // If sorted position differs from current collection position, move the item.
                    var currentIndex = VoicemailItems.IndexOf(existingViewModel);
                    if (currentIndex != i)
                    {
                        VoicemailItems.Move(currentIndex, i);
                    }
                }
                else
                {
                    // New item: insert at the correct sorted position
                    var (itemDto, accountName, extensionId) = incomingItems[dto.Id];
                    // The new view model takes its account name and extension from the map, so its
                    // later actions know which extension to address.
                    VoicemailItems.Insert(i, new VoicemailItemViewModel(dto, _logger, accountName, extensionId));
                }
            }

            HasVoicemails = VoicemailItems.Any();
            // Counted from the merged list, so the badge matches exactly what is shown.
            UnreadCount = VoicemailItems.Count(vm => !vm.Item.IsRead);

            // A captured message is used only when the list is empty; while items are shown,
            // EmptyStateMessage keeps its previous value.
            if (!HasVoicemails && !string.IsNullOrEmpty(emptyStateMessage))
            {
                // Use the specific error message if one was captured
                EmptyStateMessage = emptyStateMessage;
            }
            else if (!HasVoicemails)
            {
                // Otherwise use the default empty state message
                EmptyStateMessage = GetEmptyStateMessage();
            }
        });
    }, "Loading voicemails");
    }

    private string GetEmptyStateMessage()
    {
        // A named account gives a per-account message; with all accounts selected, the general
        // text is used.
        if (SelectedAccount != null)
            return $"No voicemails for {SelectedAccount.AccountName}";
        return "No voicemail messages";
    }

    /// <summary>
    /// Reloads accounts, which clears the selection, and then restores the previous selection by id
    /// if that account is still enabled.
    /// </summary>
    private async Task RefreshAsync()
    {
        IsRefreshing = true;
        try
        {
            // Remember the selected account ID before refreshing accounts
            var previousAccountId = SelectedAccount?.Id;
            
            // Reload accounts first
            await LoadAccountsAsync();
            
            // Restore the same account selection if it was set
            if (previousAccountId != null)
            {
                // Give the UI a moment to update the accounts collection
                await Task.Delay(100);
                // If Accounts has not yet been refilled by the main-thread callback when this
                // lookup runs, no match is found and the selection stays on all accounts.
                var refreshedAccount = Accounts.FirstOrDefault(a => a.Id == previousAccountId.Value);
                if (refreshedAccount != null)
                {
                    // Assigning through the setter starts a reload by itself, in addition to the
                    // explicit LoadVoicemailsAsync below.
                    SelectedAccount = refreshedAccount;
                }
            }
            
            // Load voicemail boxes and items based on current selection
            await LoadVoicemailBoxesAsync();
            await LoadVoicemailsAsync();
        }
        finally
        {
            // Clears the refresh flag even when a load throws, so the pull-to-refresh indicator
            // does not stay on.
            IsRefreshing = false;
        }
    }

    private async Task PlayPauseAsync(VoicemailItemViewModel voicemailVm)
    {
        // For the same item, this toggles between pause and resume. For a different item, it stops
        // the old one, then loads and plays the new one.
        await ExecuteAsync(async () =>
        {
            if (CurrentlyPlaying == voicemailVm)
            {
                if (IsPlaying)
                {
                    await _audioPlayer.PauseAsync();
                    voicemailVm.IsPlaying = false;
                    IsPlaying = false;
                }
                else
                {
                    // When resuming, the audio is loaded again only if the player reports no
                    // current voicemail; otherwise playback continues from where it paused.
                    if (_audioPlayer.CurrentVoicemail == null)
                    {
                        await _audioPlayer.LoadAsync(voicemailVm.ExtensionId, voicemailVm.Item);
                    }

                    await _audioPlayer.PlayAsync();
                    voicemailVm.IsPlaying = true;
                    IsPlaying = true;

                    // IsRead is only read here, not written. The main-thread callback refreshes
                    // IsUnread and recomputes UnreadCount from the current flags of all items.
                    if (!voicemailVm.Item.IsRead)
                    {
                        Action updateUnreadCount = () =>
                        {
                            voicemailVm.NotifyPropertyChanged(nameof(voicemailVm.IsUnread));
                            UnreadCount = VoicemailItems.Count(vm => !vm.Item.IsRead);
                        };
                        MainThread.BeginInvokeOnMainThread(updateUnreadCount);
                    }
                }
            }
            else
            {
                // Switching tracks: stop previous, load and play new
                if (CurrentlyPlaying != null)
                {
                    await _audioPlayer.StopAsync();
                    CurrentlyPlaying.IsPlaying = false;
                }

                await _audioPlayer.LoadAsync(voicemailVm.ExtensionId, voicemailVm.Item);

                // CurrentlyPlaying is assigned before PlayAsync, so state events raised once
                // playback starts update the new item rather than the old one.
                CurrentlyPlaying = voicemailVm;
                await _audioPlayer.PlayAsync();

                voicemailVm.IsPlaying = true;
                IsPlaying = true;

                if (!voicemailVm.Item.IsRead)
                {
                    Action updateUnreadCount = () =>
                    {
                        voicemailVm.NotifyPropertyChanged(nameof(voicemailVm.IsUnread));
                        UnreadCount = VoicemailItems.Count(vm => !vm.Item.IsRead);
                    };
                    MainThread.BeginInvokeOnMainThread(updateUnreadCount);
                }
            }
        }, "Controlling playback");
    }

    private async Task ToggleReadStatusAsync(VoicemailItemViewModel voicemailVm)
    {
        // Without an extension the service cannot be addressed, so the toggle is skipped with a
        // warning.
        if (voicemailVm.ExtensionId == Guid.Empty)
        {
            _logger.LogWarning("Cannot toggle read status: voicemail {Id} has no extension context", voicemailVm.Item.Id);
            return;
        }

        await ExecuteAsync(async () =>
        {
            if (voicemailVm.Item.IsRead)
            {
                // The service call comes first, and the local flags change only if it returns
                // without throwing.
                await _voicemailService.MarkAsUnreadAsync(voicemailVm.ExtensionId, voicemailVm.Item.Id);
                voicemailVm.Item.IsRead = false;
                // ListenedAt follows the flag: it is cleared when the item is marked unread and
                // set to the current UTC time when it is marked listened.
                voicemailVm.Item.ListenedAt = null;
            }
            else
            {
                await _voicemailService.MarkAsListenedAsync(voicemailVm.ExtensionId, voicemailVm.Item.Id);
                voicemailVm.Item.IsRead = true;
                voicemailVm.Item.ListenedAt = DateTime.UtcNow;
            }
            Action onMainThread = () =>
            {
                voicemailVm.NotifyPropertyChanged(nameof(voicemailVm.IsUnread));
                UnreadCount = VoicemailItems.Count(vm => !vm.Item.IsRead);
            };
            MainThread.BeginInvokeOnMainThread(onMainThread);
        }, "Updating read status");
    }

    private async Task DeleteVoicemailAsync(VoicemailItemViewModel voicemailVm)
    {
        var confirm = false;
        // Confirmation is asked only when an application window with a page exists. With no page,
        // confirm stays false and nothing is deleted.
        var page = Application.Current?.Windows?.FirstOrDefault()?.Page;
        if (page != null)
        {
            confirm = await Helpers.Ui.AlertAsync(
                "Delete Voicemail",
                "Are you sure you want to delete this voicemail?",
                "Delete",
                "Cancel");
        }

        if (!confirm)
            return;

        await ExecuteAsync(async () =>
        {
            // Playback of this item stops before the extension check, so a delete that is then
            // refused still ends its playback.
            if (CurrentlyPlaying == voicemailVm)
            {
                await _audioPlayer.StopAsync();
                CurrentlyPlaying = null;
                IsPlaying = false;
            }

            if (voicemailVm.ExtensionId == Guid.Empty)
            {
                _logger.LogWarning("Cannot delete voicemail {Id} without an extension context", voicemailVm.Item.Id);
                return;
            }

            await _voicemailService.DeleteVoicemailAsync(voicemailVm.ExtensionId, voicemailVm.Item.Id);

            Action onMainThread = () =>
            {
                // If OnVoicemailDeleted has already removed this item, Remove returns false and
                // the counts are simply recomputed.
                VoicemailItems.Remove(voicemailVm);
                HasVoicemails = VoicemailItems.Any();
                UnreadCount = VoicemailItems.Count(vm => !vm.Item.IsRead);
            };
            MainThread.BeginInvokeOnMainThread(onMainThread);
        }, "Deleting voicemail");
    }

    /// <summary>
    /// Time of the last accepted callback; MinValue lets the first tap through.
    /// </summary>
    private DateTime _lastCallbackTime = DateTime.MinValue;

    private async Task CallBackAsync(VoicemailItemViewModel voicemailVm)
    {
        // Debounce rapid taps - ignore calls within 3 seconds
        if ((DateTime.UtcNow - _lastCallbackTime).TotalSeconds < 3)
        {
            _logger.LogInformation("Callback debounced - ignoring rapid tap");
            return;
        }
        // The timestamp is set before dialing, so a failed dial still blocks retries for 3
        // seconds, while ignored taps do not extend the window. Example: a tap 2.4 s after an
        // accepted one is ignored, and a tap at 3.1 s goes through.
        _lastCallbackTime = DateTime.UtcNow;

        await ExecuteAsync(async () =>
        {
            var numberToCall = voicemailVm.Item.CallerId;
            _logger.LogInformation("Calling back {Number}", numberToCall);

            // Use SelectedAccount if set (not "All accounts"), otherwise find first enabled account
            SipAccount? accountToUse;
            if (SelectedAccount != null)
            {
                accountToUse = SelectedAccount;
            }
            else
            {
                var accounts = await _sipAccountService.GetAccountsAsync();
                // With all accounts selected, the callback goes out from the first enabled account
                // in the service's order, not from the account that received the voicemail.
                accountToUse = accounts.FirstOrDefault(a => a.IsEnabled);
            }

            if (accountToUse == null)
            {
                _logger.LogWarning("No available account for callback");
                return;
            }

            var callId = await _callLifecycleService.MakeCallAsync(numberToCall, accountToUse.Id);
            // A null or empty call id counts as a failed callback and is only logged.
            if (!string.IsNullOrEmpty(callId))
            {
                _logger.LogInformation("Callback initiated to {Number} from account {AccountName}, CallId: {CallId}", numberToCall, accountToUse.AccountName, callId);
            }
            else
            {
                _logger.LogWarning("Failed to initiate callback to {Number}", numberToCall);
            }
        }, $"Calling back {voicemailVm.Item.CallerId}", showLoading: true);
    }

    private void ToggleSpeaker()
    {
        // The flag is flipped first, and the new value is then applied to the player.
        IsSpeakerOn = !IsSpeakerOn;
        _audioPlayer.SetSpeakerOutput(IsSpeakerOn);
        _logger.LogInformation("Speaker toggled to {State}", IsSpeakerOn ? "on" : "off");
    }

    private async Task ChangePlaybackSpeedAsync()
    {
        // Speeds cycle 1.0, 1.5, 2.0 and back to 1.0. Any other current speed resets to 1.0, so
        // 1.25 maps to 1.0.
        var newSpeed = _audioPlayer.PlaybackSpeed switch
        {
            1.0 => 1.5,
            1.5 => 2.0,
            2.0 => 1.0,
            _ => 1.0
        };

        await _audioPlayer.SetPlaybackSpeedAsync(newSpeed);
        // One decimal is always shown, so 2.0 reads "2.0x", matching the initial "1.0x".
        PlaybackSpeed = $"{newSpeed:F1}x";
    }

    private async Task DownloadCurrentVoicemailAsync()
    {
        // Only the item currently playing can be exported. Its audio is downloaded, written to the
        // app cache and handed to the system share sheet, and every failure is logged rather than
        // rethrown.
        var playing = CurrentlyPlaying;
        if (playing == null)
        {
            _logger.LogInformation("Download requested but nothing is playing");
            return;
        }

        try
        {
            if (playing.ExtensionId == Guid.Empty)
            {
                _logger.LogWarning("Cannot download voicemail {Id} without an extension context", playing.Item.Id);
                return;
            }

            await using var audio = await _voicemailService.DownloadVoicemailAudioAsync(playing.ExtensionId, playing.Item.Id);
            if (audio == null)
            {
                _logger.LogWarning("DownloadVoicemailAudioAsync returned null for {Id}", playing.Item.Id);
                return;
            }

            // Splitting on invalid file-name characters and joining the pieces removes those
            // characters, so a caller name "A/B" becomes "AB"; a null name falls back to
            // "voicemail".
            var baseName = string.Concat((playing.CallerName ?? "voicemail").Split(Path.GetInvalidFileNameChars()));
            // The id in N format (32 hex digits, no hyphens) keeps the file names of different
            // voicemails distinct even when the caller names match.
            var fileName = $"{baseName}-{playing.Item.Id:N}.mp3";
            var cachePath = Path.Combine(FileSystem.Current.CacheDirectory, fileName);

            // The inner using block closes the file before sharing, so the share target receives
            // the complete file.
            await using (var file = File.Create(cachePath))
            {
                await audio.CopyToAsync(file);
            }

            await Share.Default.RequestAsync(new ShareFileRequest
            {
                Title = "Voicemail",
                File = new ShareFile(cachePath, "audio/mpeg")
            });
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to download voicemail {Id}", playing.Item.Id);
        }
    }

    private void OnUnreadCountChanged(object? sender, int count)
    {
        MainThread.BeginInvokeOnMainThread(() =>
        {
            // The service's count is taken as given and replaces any value computed from the list.
            UnreadCount = count;
        });
    }

    private void OnVoicemailDeleted(object? sender, Guid voicemailItemId)
    {
        MainThread.BeginInvokeOnMainThread(() =>
        {
            // An id that is not in the list is ignored; otherwise the item is removed and both the
            // presence flag and the unread count are recomputed.
            var item = VoicemailItems.FirstOrDefault(vm => vm.Item.Id == voicemailItemId);
            if (item != null)
            {
                VoicemailItems.Remove(item);
                HasVoicemails = VoicemailItems.Any();
                UnreadCount = VoicemailItems.Count(vm => !vm.Item.IsRead);
            }
        });
    }

    private void OnPlaybackStateChanged(object? sender, PlaybackStateChangedEventArgs e)
    {
        MainThread.BeginInvokeOnMainThread(() =>
        {
            // Any state other than Playing counts as not playing, and the same flag is copied to
            // the current item.
            IsPlaying = e.State == PlaybackState.Playing;
            if (CurrentlyPlaying != null)
            {
                CurrentlyPlaying.IsPlaying = IsPlaying;
            }
        });
    }

    private void OnPlaybackProgressChanged(object? sender, PlaybackProgressEventArgs e)
    {
        MainThread.BeginInvokeOnMainThread(() =>
        {
            PlaybackProgress = e.Progress;
            // Within the format, the colon is escaped with a backslash, so it is printed literally
            // between two-digit minutes and seconds; the result differs in form from the initial
            // "0:00".
            PlaybackPosition = $"{e.Position:mm\\:ss}";
            PlaybackDuration = $"{e.Duration:mm\\:ss}";
        });
    }

    private void OnPlaybackCompleted(object? sender, EventArgs e)
    {
        MainThread.BeginInvokeOnMainThread(() =>
        {
            // Clears the current track completely, so playing the same item again goes through the
            // load path rather than the resume path.
            if (CurrentlyPlaying != null)
            {
                CurrentlyPlaying.IsPlaying = false;
            }
            CurrentlyPlaying = null;
            IsPlaying = false;
            PlaybackProgress = 0;
        });
    }
}
