using System.Collections.Concurrent;
using Microsoft.Maui.Controls;

namespace Softphone.Mobile.Core.Resources;

/// <summary>
/// Centralized icon inventory for the app. Each constant is the asset base name (without
/// extension). Swap individual constants here to localize a visual change to one screen.
/// </summary>
public static class Icons
{
    // Top-level app navigation tabs
    public const string Dial = "icon_dial";
    public const string Phone = "icon_phone";
    public const string PhoneWhite = "icon_phone_white";
    public const string History = "icon_history";
    public const string Contacts = "icon_contacts";
    public const string Voicemail = "icon_voicemail";
    public const string Settings = "icon_settings";
    public const string Console = "icon_console";

    // Call history direction
    public const string CallMade = "icon_call_made";
    public const string CallMissed = "icon_call_missed";
    public const string CallReceived = "icon_call_received";
    public const string Inbound = "icon_inbound";
    public const string Outbound = "icon_outbound";
    public const string MissedCall = "icon_missed_call";

    // Active call screen controls
    public const string Call = "icon_call";
    public const string CallWhite = "icon_call_white";
    public const string CallGray = "icon_call_gray";
    public const string CallActive = "icon_call_active";
    public const string Mute = "icon_mute";
    public const string Unmute = "icon_unmute";
    public const string Speaker = "icon_speaker";
    public const string SpeakerWhite = "icon_speaker_white";
    public const string SpeakerOff = "icon_speaker_off";
    public const string SpeakerOffWhite = "icon_speaker_off_white";
    public const string Hold = "icon_hold";
    public const string Transfer = "icon_transfer";
    public const string Keypad = "icon_keypad";

    // Voicemail controls
    public const string Download = "icon_download";
    public const string DownloadWhite = "icon_download_white";
    public const string DialWhite = "icon_dial_white";
    public const string TrashWhite = "icon_trash_white";
    public const string Play = "icon_play";
    public const string Pause = "icon_pause";
    public const string PlayWhite = "icon_play_white";
    public const string PauseWhite = "icon_pause_white";
    public const string SkipForward = "icon_skip_forward";
    public const string SkipBackward = "icon_skip_backward";

    // Generic actions
    public const string Add = "icon_add";
    public const string AddWhite = "icon_add_white";
    public const string Edit = "icon_edit";
    public const string EditWhite = "icon_edit_white";
    public const string Trash = "icon_trash";
    public const string Check = "icon_check";
    public const string CheckWhite = "icon_check_white";
    public const string Close = "icon_close";
    public const string CloseWhite = "icon_close_white";
    public const string ChevronRight = "icon_chevron_right";
    public const string ChevronRightWhite = "icon_chevron_right_white";
    public const string ChevronUp = "icon_chevron_up";
    public const string ChevronUpWhite = "icon_chevron_up_white";
    public const string ChevronDown = "icon_chevron_down";
    public const string ChevronDownWhite = "icon_chevron_down_white";

    // Favorites
    public const string StarFilled = "icon_star_filled";
    public const string StarOutline = "icon_star_outline";
    public const string HeartFilled = "icon_heart_filled";
    public const string HeartFilledDark = "icon_heart_filled_dark";
    public const string HeartOutline = "icon_heart_outline";
    public const string HeartOutlineDark = "icon_heart_outline_dark";

    // General
    public const string User = "icon_user";
    public const string Group = "icon_group";
    public const string Smartphone = "icon_smartphone";
    public const string Building = "icon_building";

    /// <summary>
    /// Returns the platform-appropriate asset name for the given logical icon name.
    /// On Windows the scale-200 PNG file name is returned; on all other platforms the
    /// plain name is returned and MAUI resolves the platform-specific file automatically.
    /// </summary>
    public static string Resolve(string name)
    {
        // Null, empty and whitespace input is passed back unchanged, with no suffix added.
        if (string.IsNullOrWhiteSpace(name))
        {
            return name;
        }

        // The check runs at runtime on every call, so the same build resolves differently on each
        // platform.
        if (OperatingSystem.IsWindows())
        {
            // For example, "icon_call" becomes "icon_call.scale-200.png". The file must exist
            // under that exact name, since no other scale is tried.
            return name + ".scale-200.png";
        }

        return name;
    }

    // Cache one ImageSource per icon name so repeated lookups return the same instance.
    private static readonly ConcurrentDictionary<string, ImageSource> _imageSourceCache = new();

    /// <summary>
    /// Single resolution point for icons used in bindings, applying the platform
    /// asset name in one place. Caches the result so repeated calls return the same instance.
    /// </summary>
    public static ImageSource? ToImageSource(string? name)
    {
        // Blank names give null rather than an image, so a binding with no icon shows nothing.
        if (string.IsNullOrWhiteSpace(name))
        {
            return null;
        }

        // The key is the logical name before Resolve is applied, and entries are never evicted.
        // Under concurrent first calls the factory may run more than once, but only one
        // ImageSource is stored and returned for that name.
        return _imageSourceCache.GetOrAdd(name, static n => ImageSource.FromFile(Resolve(n)));
    }
}
