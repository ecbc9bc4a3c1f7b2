using DataModels.ApiModels.OperatorConsole;

namespace Softphone.Shared.Services.OperatorConsole;

/// <summary>
/// Collapses the two status dimensions reported per extension into the
/// single lamp vocabulary the console actually renders.
///
/// <para><b>Why two dimensions, not one</b>: registration and occupancy are
/// different facts, and a lamp that collapses them is how an operator comes to
/// believe a line is usable when only its phone is asleep. The goal is to keep
/// that distinction and to display an honest "don't know" rather than guessing
/// a calmer value.</para>
/// </summary>
public static class ConsoleLampState
{
    private const string Connected = "Connected";
    private const string Ringing = "Ringing";
    private const string Calling = "Calling";
    private const string Held = "Held";
    private const string Idle = "Idle";

    private const string Registered = "Registered";
    private const string Unregistered = "Unregistered";
    private const string DoNotDisturb = "DoNotDisturb";

    /// <summary>
    /// Occupancy wins over registration; an extension with no usable status
    /// reads as unknown rather than offline.
    /// </summary>
    public static ConsoleLamp For(ConsoleExtensionState extension)
    {
        var occupancy = extension.CallStatus;

        // Checks run in a fixed order; a status outside these five falls through to registration.
        if (occupancy == Connected)
        {
            return ConsoleLamp.Busy;
        }
        if (occupancy == Ringing)
        {
            return ConsoleLamp.Ringing;
        }
        if (occupancy == Calling)
        {
            return ConsoleLamp.Calling;
        }
        if (occupancy == Held)
        {
            return ConsoleLamp.Held;
        }
        if (occupancy == Idle)
        {
            // `Idle` is not "available" when the registration dimension already
            // says there is nothing to reach.
            return extension.RegistrationStatus == Unregistered ? ConsoleLamp.Offline : ConsoleLamp.Idle;
        }

        // No known occupancy: registration decides.
        return extension.RegistrationStatus switch
        {
            Unregistered => ConsoleLamp.Offline,
            Registered => ConsoleLamp.Idle,
            _ => ConsoleLamp.Unknown
        };
    }

    /// <summary>
    /// The text an operator reads, which is not always the lamp's name.
    /// </summary>
    public static string Label(ConsoleExtensionState extension)
    {
        switch (extension.CallStatus)
        {
            case Connected:
                return "On a call";
            case Ringing:
                return "Ringing";
            case Calling:
                return "Calling";
            case Held:
                return "On hold";
        }

        // With no call status, Unregistered wins over DND, so an offline DND extension reads
        // "Offline".
        if (extension.RegistrationStatus == Unregistered)
        {
            return "Offline";
        }

        // DND outranks availability: an operator must not be offered pickup or
        // monitor against an extension that has asked not to be disturbed.
        if (extension.PresenceStatus == DoNotDisturb)
        {
            return "Do not disturb";
        }

        // Presence never makes an extension "Available"; only a Registered status does.
        return extension.RegistrationStatus == Registered ? "Available" : "Unknown";
    }

    /// <summary>
    /// Whether the extension has a call the operator can act on, and therefore
    /// whether the call controls apply.
    /// </summary>
    public static bool HasActionableCall(ConsoleExtensionState extension) => extension.CurrentCall is not null;
}
