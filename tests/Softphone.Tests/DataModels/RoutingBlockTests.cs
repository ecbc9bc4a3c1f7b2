/*
 * Runs the phone system routing blocks in memory. It checks the output key and completion flag
 * each block type returns for a call, and the output labels each block offers. It checks the type
 * name a calling point block takes from its target and the problems that validation reports.
 * TimeOfDayModule matching is tested against a Monday-only window, once within a day and once
 * across midnight.
 */
using DataModels.EntityModels.PhoneSystemRouting;
using DataModels.EntityModels.Platform;
using DataModels.EntityModels.Platform.CallingPoints;
using DataModels.EntityModels.Platform.SystemModules;

namespace Softphone.Tests.DataModels;

public class RoutingBlockTests
{
    /// <summary>
    /// Builds one entry that lists Monday only, so any other weekday fails to match whatever the
    /// time.
    /// </summary>
    private static TimeOfDayModule WeekdayHours(TimeSpan from, TimeSpan to) => new()
    {
        TimeOfDayEntries =
        {
            new TimeOfDayEntry { DaysOfWeek = { DayOfWeek.Monday }, TimeFrom = from, TimeTo = to }
        }
    };

    [Fact]
    public void Blocks_RouteACallThroughTheirOutputs()
    {
        // One inbound call with no fields set is handed to every block below.
        var call = new ActiveInboundCall();

        Assert.Equal("call", new EntryPointBlock { Name = "In" }.HandleCall(call).OutputKey);
        // An IVR block with no module answers with its timeout output.
        Assert.Equal("timeout", new IvrBlock { Name = "Menu" }.HandleCall(call).OutputKey);
        Assert.True(new CallingPointBlock { Name = "Desk" }.HandleCall(call).IsComplete);
        var hangup = new HangupBlock { Name = "Bye", HangupReason = "Closed" }.HandleCall(call);
        Assert.True(hangup.IsComplete);
        Assert.Equal("Closed", hangup.Context["hangup_reason"]);
        // The reported type follows the calling point assigned to the block, so the same block
        // class reports Voicemail or ExternalNumber.
        Assert.Equal("Voicemail", new CallingPointBlock { CallingPoint = new Voicemail() }.GetRoutingBlockType());
        Assert.Equal("ExternalNumber", new CallingPointBlock { CallingPoint = new ExternalNumber() }.GetRoutingBlockType());
    }

    [Theory]
    [InlineData(2024, 1, 1, 9, 0, true)]    // Monday, inside 08:00-17:00
    [InlineData(2024, 1, 1, 17, 0, true)]   // window end is inclusive
    [InlineData(2024, 1, 1, 17, 1, false)]
    [InlineData(2024, 1, 2, 9, 0, false)]   // Tuesday is not listed
    public void TimeOfDayModule_MatchesWindow(int y, int mo, int d, int h, int mi, bool expected)
    {
        var module = WeekdayHours(new TimeSpan(8, 0, 0), new TimeSpan(17, 0, 0));

        Assert.Equal(expected, module.Match(new DateTime(y, mo, d, h, mi, 0)));
    }

    [Theory]
    [InlineData(23, true)]
    [InlineData(5, true)]
    [InlineData(12, false)]
    public void TimeOfDayModule_WindowWrapsMidnight(int hour, bool expected)
    {
        // The start (22:00) is later than the end (06:00), so the window covers late evening and
        // early morning: 23:00 and 05:00 match, noon does not. Every case is on the Monday itself.
        var module = WeekdayHours(new TimeSpan(22, 0, 0), new TimeSpan(6, 0, 0));

        Assert.Equal(expected, module.Match(new DateTime(2024, 1, 1, hour, 0, 0)));
    }

    [Fact]
    public void GetOutputLabels_ExtensionWithoutVoicemailOffersNoAnswer()
    {
        // A bare extension has no voicemail, so its block offers a "no-answer" output. The
        // extension below carries a voicemail, and its block offers no outputs at all.
        var toExtension = new CallingPointBlock { CallingPoint = new Extension() };
        var toVoicemailExtension = new CallingPointBlock
        {
            CallingPoint = new Extension { ExtensionVoicemailId = Guid.NewGuid(), Voicemail = new ExtensionVoicemail() }
        };
        // The key sequence assertion also fixes the order: "match" before "no-match".
        var timeOfDay = new TimeOfDayBlock { SystemModule = new TimeOfDayModule() };

        Assert.Equal("No Answer / Busy", toExtension.GetOutputLabels()["no-answer"]);
        Assert.Empty(toVoicemailExtension.GetOutputLabels());
        Assert.Equal(new[] { "match", "no-match" }, timeOfDay.GetOutputLabels().Keys);
        Assert.Empty(new HangupBlock().GetOutputLabels());
    }

    [Fact]
    public void ValidateConfiguration_ReportsMissingSettings()
    {
        var entry = new EntryPointBlock { Name = "In" };
        var ivr = new IvrBlock { Name = "Menu", SystemModule = new Ivr { InputTimeoutSeconds = 0 } };
        var target = new CallingPointBlock { Name = "Desk", CallingPointId = Guid.NewGuid(), CallingPoint = new Extension { IsActive = false } };

        Assert.Contains("Phone number is required for non-default entry points", entry.ValidateConfiguration());
        // With IsDefault set, the phone number rule does not apply, and validation reports
        // nothing.
        Assert.Empty(new EntryPointBlock { Name = "In", IsDefault = true }.ValidateConfiguration());
        Assert.Contains("IVR timeout seconds must be greater than 0", ivr.ValidateConfiguration());
        Assert.Contains("Target calling point is not active", target.ValidateConfiguration());
    }
}
