/*
 * Holds one account's voicemail message-waiting counts and shortcode, and derives the card's
 * display text from them. The settable properties are plain auto-properties and raise no change
 * events, so after updating them callers must call NotifyPropertyChanged for each affected name,
 * including derived ones such as CountsText and HelpText.
 */
using Softphone.Mobile.Core.ViewModels.Voicemail;
using Microsoft.Extensions.Logging;

namespace Softphone.Mobile.Core.ViewModels.Voicemail
{
    /// <summary>
    /// Per-account MWI notification card.
    /// </summary>
    public class MwiCardViewModel : BaseViewModel
    {
        public Guid AccountId { get; }
        public string AccountName { get; set; } = string.Empty;
        public int NewCount { get; set; }
        public int OldCount { get; set; }
        public string? VoicemailShortcode { get; set; }
        public DateTime? LastNotifyAtUtc { get; set; }

        public MwiCardViewModel(Guid accountId, ILogger? logger = null) : base(logger)
        {
            AccountId = accountId;
        }

        public bool HasShortcode => !string.IsNullOrWhiteSpace(VoicemailShortcode);
        public bool HasNewMessages => NewCount > 0;

        /// <summary>
        /// With NewCount 3 and OldCount 5 this gives "3 new, 5 saved"; with NewCount 0 (or
        /// negative) only "5 saved" is shown.
        /// </summary>
        public string CountsText => HasNewMessages
            ? $"{NewCount} new, {OldCount} saved"
            : $"{OldCount} saved";

        /// <summary>
        /// A whitespace-only shortcode counts as missing and selects the no-shortcode message.
        /// </summary>
        public string HelpText =>
            !HasShortcode
                ? VoicemailViewModel.GetLocalizedString("Voicemail_MWI_NoShortcode")
                : VoicemailViewModel.GetLocalizedString("Voicemail_MWI_TapToCall");

        public void NotifyPropertyChanged(string propertyName)
            => OnPropertyChanged(propertyName);
    }
}
