/*
 * Seeds two calls for a new account into the running program's call state: a missed inbound call
 * today and an answered outbound call yesterday. It then drives a history view model built apart
 * from the shell through its filter options. For each filter it checks the day groups shown, and
 * at the end the empty state of an account with no calls. A fresh account id keeps these records
 * apart from the calls of the other tests sharing the program.
 */
using DataModels.ApiModels.SoftPhone;
using Microsoft.Extensions.DependencyInjection;
using Softphone.Shared.Models;
using Softphone.Shared.Services.Interfaces;
using Softphone.Shared.ViewModels;
using CallDirection = DataModels.ApiModels.SoftPhone.CallDirection;

namespace Softphone.Tests.Desktop;

[Collection(DesktopProgramCollection.Name)]
public class CallHistoryListTests(DesktopProgram program)
{
    [Fact]
    public async Task TheHistoryListFiltersMissedAndOutgoingCallsAndGroupsThemByDay()
    {
        var account = new SipAccount { Id = Guid.NewGuid(), AccountName = "History filters" };
        var calls = program.Get<ICallStateService>();
        // One minute after midnight keeps the record under today; noon of the previous day lands
        // in the yesterday group.
        var today = DateTime.Today.AddMinutes(1);
        var yesterday = DateTime.Today.AddDays(-1).AddHours(12);
        await calls.AddCallRecordAsync(new CallRecord { Id = Guid.NewGuid(), AccountId = account.Id, FromNumber = "07700900001", ToNumber = "100",
            Direction = CallDirection.Inbound, StartTime = today, EndTime = today, IsMissed = true });
        await calls.AddCallRecordAsync(new CallRecord { Id = Guid.NewGuid(), AccountId = account.Id, FromNumber = "100", ToNumber = "07700900002",
            Direction = CallDirection.Outbound, StartTime = yesterday, AnsweredTime = yesterday, EndTime = yesterday.AddMinutes(2) });

        // Its own list, joined with the program's services as the shell's is.
        var history = await program.OnMain(() => Task.FromResult(ActivatorUtilities.CreateInstance<CallHistoryViewModel>(program.Services)));
        // Renders each group as "Day: numbers", joined by " | ". The contact number is the caller
        // for the inbound call and the callee for the outbound one.
        string Shown() => string.Join(" | ", history.CallRecordGroups.Select(g => g.DateGrouping + ": " + string.Join(",", g.Select(i => i.CallRecord.GetContactNumber()))));
        async Task ShowAsync(SipAccount selected, int filter, string expected)
        {
            // Filter indexes 0, 1 and 3 give all, missed and outgoing calls, as the expected
            // strings show.
            await program.OnMain(() => { history.SelectedAccount = selected; history.SelectedFilterOption = history.FilterOptions[filter]; });
            await program.OnMain(() => history.LoadCallHistoryAsync());
            // Loading can finish after the command returns, so the rendered text is polled until
            // it matches.
            await DesktopProgram.WaitUntilAsync(() => Shown() == expected);
        }

        await ShowAsync(account, 0, "Today: 07700900001 | Yesterday: 07700900002");
        await ShowAsync(account, 1, "Today: 07700900001");
        await ShowAsync(account, 3, "Yesterday: 07700900002");
        Assert.True(history.HasCallHistory);

        // An account with no records under the missed filter shows nothing and the missed-specific
        // empty message.
        await ShowAsync(new SipAccount { Id = Guid.NewGuid(), AccountName = "No calls" }, 1, "");
        Assert.False(history.HasCallHistory);
        Assert.Equal("No missed calls", history.EmptyStateMessage);
    }
}
