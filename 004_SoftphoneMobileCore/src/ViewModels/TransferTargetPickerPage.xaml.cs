/*
 * Holds one displayable row of a transfer target list, either a contact tagged with its source or
 * a section header.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Maui.ApplicationModel;
using Softphone.Shared.Models.Api;
using Softphone.Shared.Services.Interfaces;

namespace Softphone.Mobile.Core.ViewModels;

/// <summary>
/// Displayable transfer target, tagged with the source it came from.
/// </summary>
public class TransferContactItem
{
    public string DisplayName { get; init; } = string.Empty;
    public string Number { get; init; } = string.Empty;
    public string? Subtitle { get; init; }
    public string Initials { get; init; } = "?";
    public TransferContactSource Source { get; init; }
    public bool IsHeader { get; init; }

    /// <summary>
    /// Builds a section title row with IsHeader set, Source set to Directory, Number left empty and
    /// Initials left as "?".
    /// </summary>
    public static TransferContactItem Header(string title)
        => new() { DisplayName = title, IsHeader = true, Source = TransferContactSource.Directory };
}
