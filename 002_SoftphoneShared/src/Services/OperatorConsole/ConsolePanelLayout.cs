using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

using Microsoft.Extensions.Logging;
using DataModels.ApiModels.OperatorConsole;
using Softphone.Shared.Services.Interfaces;

namespace Softphone.Shared.Services.OperatorConsole;

/// <summary>
/// A user-arranged collection of extension panels. Purely presentational — no
/// portal round-trip — but an ID the server no longer reports is dropped on
/// <see cref="ConsolePanelLayout.Reconcile"/>, never loaded into the UI to fail
/// visibly later.
/// </summary>
public sealed class ConsolePanelGroup
{
    /// <summary>
    /// Assigned at creation and kept when the group is renamed or reordered.
    /// </summary>
    public string Id { get; set; } = Guid.NewGuid().ToString("N");

    public string Name { get; set; } = "Extensions";

    public List<Guid> ExtensionIds { get; set; } = new();
}

/// <summary>
/// The whole arrangement: an ordered list of <see cref="ConsolePanelGroup"/>s.
/// Deliberately one document rather than one row per group, so a save is a
/// single write and a concurrent edit can only ever lose-whole, never
/// produce a half-moved arrangement.
/// </summary>
public sealed class ConsolePanelLayout
{
    public List<ConsolePanelGroup> Groups { get; set; } = new();

    /// <summary>
    /// The layout a console starts from: one open container.
    /// </summary>
    public static ConsolePanelLayout Default() => new()
    {
        Groups = { new ConsolePanelGroup { Name = "Extensions" } }
    };

    /// <summary>
    /// Drop references the server no longer reports and collect the rest into the
    /// first group, so a panel never silently vanishes off the board.
    /// The result is the arrangement the user sees — including on first launch
    /// and after an extension is removed from the portal.
    /// </summary>
    public ConsolePanelLayout Reconcile(IReadOnlyList<ConsoleExtensionState> extensions)
    {
        // Duplicate IDs in the server list collapse into the set here.
        var present = extensions.Select(e => e.Id).ToHashSet();
        var placed = new HashSet<Guid>();

        var groups = Groups
            .Select(g => new ConsolePanelGroup
            {
                Id = g.Id,
                Name = g.Name,
                ExtensionIds = g.ExtensionIds
                    .Where(id => present.Contains(id) && placed.Add(id))
                    .ToList()
            })
            .ToList();

        // Unplaced IDs keep the server's order when appended, and all go to the first group.
        var unplaced = extensions.Where(e => !placed.Contains(e.Id)).Select(e => e.Id).ToList();
        if (unplaced.Count > 0)
        {
            // A stored layout with no groups gets a fresh default group, so appending never
            // indexes an empty list.
            if (groups.Count == 0)
            {
                groups.Add(new ConsolePanelGroup { Name = "Extensions" });
            }

            groups[0].ExtensionIds.AddRange(unplaced);
        }

        // A new layout is built each time; this instance and its groups are left unchanged.
        return new ConsolePanelLayout { Groups = groups };
    }
}
