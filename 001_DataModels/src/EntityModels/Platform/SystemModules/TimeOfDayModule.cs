/*
 * Routing module that splits calls by whether the current local time falls inside any configured
 * weekday and time window. ProcessCallAsync loads this module's entries from the database when
 * none are attached, then returns a "match" or "no-match" output key. GetRoutingOutputs builds the
 * two corresponding outputs with display labels and flags which one applies right now. Match is
 * the shared test, and all three callers pass it DateTime.Now.
 */
using System.Text.Json.Serialization;
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json;
using DataModels.ApiModels;
using DataModels.ApiModels.RoutingFlow;
using Microsoft.EntityFrameworkCore;
using DataModels.ApiModels.CallState;
namespace DataModels.EntityModels.Platform.SystemModules;

public class TimeOfDayModule : SystemModule
{
    
    public virtual ICollection<TimeOfDayEntry> TimeOfDayEntries { get; set; } = new List<TimeOfDayEntry>();
    
    public string LabelOnMatch { get; set; } = "In Hours";
    public string LabelOnNoMatch { get; set; } = "Out of Hours";
    
    
    /// <summary>
    /// Excluded from the database mapping and recomputed from the current local time on every read.
    /// </summary>
    [NotMapped]
    public bool MatchTimeOfDay
    {
        get { return Match(DateTime.Now); }
    }

    public override async Task<Dictionary<string, string>> ProcessCallAsync(ActiveCallState callState, Microsoft.EntityFrameworkCore.DbContext dbContext)
    {
        // The query runs only when the collection is null or empty, so already loaded entries skip
        // it; if the database also has none, Match returns false.
        if (TimeOfDayEntries == null || !TimeOfDayEntries.Any())
        {
            var entries = await dbContext.Set<TimeOfDayEntry>()
                .Where(e => e.TimeOfDayModule.Id == Id)
                .ToListAsync();

            TimeOfDayEntries = entries;
            
        }
        
        // The call path evaluates local time, as MatchTimeOfDay and GetRoutingOutputs do.
        bool match =  Match(DateTime.Now);
            
        // The output keys are the same ones GetRoutingOutputs declares, so the flow can follow
        // whichever output was chosen.
        return new Dictionary<string, string>
        {
            ["action"] = "update_and_continue",
            ["outputKey"] = match ? "match" : "no-match"
        };
    }

    public override List<RoutingOutput> GetRoutingOutputs()
    {
        // Blank or whitespace labels fall back to the defaults, so both outputs always have
        // display text.
        var matchLabel = !string.IsNullOrWhiteSpace(LabelOnMatch) ? LabelOnMatch : "In Hours";
        var noMatchLabel = !string.IsNullOrWhiteSpace(LabelOnNoMatch) ? LabelOnNoMatch : "Out of Hours";
            
        bool matches= Match(DateTime.Now);

        return new List<RoutingOutput>
            {
                new RoutingOutput("match", matchLabel, 1, "success", false, matches),
                new RoutingOutput("no-match", noMatchLabel, 2, "danger", false, !matches)
            };
    }
    public bool Match(DateTime timeStamp)
    {
        var day = timeStamp.DayOfWeek;
        var time = timeStamp.TimeOfDay;

        // A timestamp matches when any entry lists its weekday and its time lies within that
        // entry's range, with both ends inclusive.
        return TimeOfDayEntries != null && TimeOfDayEntries.Any(entry =>
        {
            // The weekday is taken from the timestamp itself, so with a 22:00–06:00 entry, 05:00
            // on Tuesday matches only if Tuesday is listed.
            if (entry.DaysOfWeek == null || !entry.DaysOfWeek.Contains(day))
                return false;

            // If time range wraps over midnight (e.g., 22:00–06:00)
            if (entry.TimeTo < entry.TimeFrom)
            {
                // Match if time is after TimeFrom or before TimeTo
                return time >= entry.TimeFrom || time <= entry.TimeTo;
            }

            // Normal time range (e.g., 08:00–17:00)
            return time >= entry.TimeFrom && time <= entry.TimeTo;
        });
    }


}
