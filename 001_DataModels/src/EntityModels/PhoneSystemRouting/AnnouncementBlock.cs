/*
 * A routing block that plays the announcement held in its SystemModule and then moves on.
 * HandleCall sends the call to the "complete" output that GetOutputLabels declares, along with an
 * estimated duration. ValidateConfiguration adds an error when no announcement audio is linked.
 * The description methods build designer text from the same announcement.
 */
using System.ComponentModel.DataAnnotations.Schema;
using DataModels.EntityModels.Platform;
using DataModels.EntityModels.Platform.SystemModules;

namespace DataModels.EntityModels.PhoneSystemRouting;

public class AnnouncementBlock : SystemRoutingBlock
{
    /// <summary>
    /// Get the announcement module from SystemModule
    /// </summary>
    [NotMapped]
    public AnnouncementModule? AnnouncementModule => SystemModule as AnnouncementModule;
    
    /// <summary>
    /// The call argument is never read. The "complete" key passed on here must match the only key
    /// in GetOutputLabels.
    /// </summary>
    public override RoutingDecision HandleCall(ActiveInboundCall call)
    {
        // Announcement plays, then continues to next block
        var estimatedDuration = TimeSpan.FromSeconds(GetEstimatedAnnouncementDuration());
        // Example: a linked announcement of 30 seconds gives ContinueTo("complete", 00:00:30).
        // Without a linked announcement the wait is 10 seconds.
        return RoutingDecision.ContinueTo("complete", estimatedDuration);
    }

    public override Dictionary<string, string> GetOutputLabels()
    {
        return new Dictionary<string, string>
        {
            { "complete", "Announcement Complete" }
        };
    }

    public override string GetRoutingBlockType() => "Announcement";
    
    public override List<string> ValidateConfiguration()
    {
        var errors = base.ValidateConfiguration();
        
        // This catches two cases: a SystemModule that is not an AnnouncementModule, which makes
        // the cast null, and a module with no Announcement.
        if (AnnouncementModule?.Announcement == null)
        {
            errors.Add("No announcement audio configured");
        }

        return errors;
    }
    
    /// <summary>
    /// The 10-second fallback applies only when the module or the announcement is missing. A
    /// configured length of 0 is returned as 0.
    /// </summary>
    private int GetEstimatedAnnouncementDuration()
    {
        // Get announcement duration from linked announcement
        return AnnouncementModule?.Announcement?.LengthInSeconds ?? 10;
    }
    
    public string GetAnnouncementDescription()
    {
        if (AnnouncementModule?.Announcement != null)
        {
            // The seconds suffix is left out when the length is zero or negative. For example,
            // "Welcome" at 12 seconds gives "Announcement: Welcome (12s)", and at 0 seconds gives
            // "Announcement: Welcome".
            var duration = AnnouncementModule.Announcement.LengthInSeconds > 0 ? $" ({AnnouncementModule.Announcement.LengthInSeconds}s)" : "";
            return $"Announcement: {AnnouncementModule.Announcement.Name}{duration}";
        }
        return "No announcement configured";
    }
    
    public string GetConfigurationSummary()
    {
        return GetAnnouncementDescription();
    }
}
