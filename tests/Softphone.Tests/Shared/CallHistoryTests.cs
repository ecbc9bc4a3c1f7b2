/*
 * Tests the call history kept by the call state service, each test on its own SharedHost. A helper
 * creates a SIP account through the account service and marks it registered in memory, so calls
 * can be placed without real registration. The tests add records directly or place, answer and end
 * a call, then read the history back whole or for one account. They check newest-first order, the
 * event raised for a new record, the refusal to dial from an unregistered account, and a cap of
 * 100 records per account.
 */
using DataModels.ApiModels.SoftPhone;
using DataModels.Enums;
using CallDirection = DataModels.ApiModels.SoftPhone.CallDirection;
using Softphone.Shared.Models;
using Softphone.Shared.Services.Interfaces;

namespace Softphone.Tests.Shared;

public class CallHistoryTests
{
    private static async Task<SipAccount> RegisteredAccountAsync(SharedHost host, string name = "Office")
    {
        var account = await host.Get<ISipAccountService>().CreateAccountAsync(new CreateSipAccountRequest
        {
            AccountName = name, Username = "201", Password = "secret", Domain = "pbx.test", ProxyPort = 443
        });
        // Only the returned object's status is set; no SIP registration takes place.
        account.RegistrationStatus = SipRegistrationStatus.Registered;
        return account;
    }

    [Fact]
    public async Task EndedCallIsRecordedAndListedNewestFirst()
    {
        using var host = new SharedHost();
        var calls = host.Get<ICallStateService>();
        // A fresh host starts with an empty history.
        Assert.Empty(await calls.GetCallHistoryAsync());

        var account = await RegisteredAccountAsync(host);
        // This missed inbound record is an hour old, so the call placed below sorts ahead of it.
        await calls.AddCallRecordAsync(new CallRecord
        {
            Id = Guid.NewGuid(), AccountId = account.Id, AccountName = "Office", FromNumber = "07700900123", ToNumber = "201",
            Direction = CallDirection.Inbound, StartTime = DateTime.UtcNow.AddHours(-1), EndTime = DateTime.UtcNow.AddHours(-1), IsMissed = true
        });
        CallRecord? added = null;
        // The handler is attached after the direct add, so `added` captures only the record made
        // when the call ends.
        calls.CallRecordAdded += (_, e) => added = e.Record;

        var call = await calls.InitiateCallAsync(account.Id, "02079460000", "Front desk");
        Assert.True(await calls.AnswerCallAsync(call.Id));
        Assert.True(await calls.EndCallAsync(call.Id));

        var history = await calls.GetCallHistoryAsync();
        Assert.Equal(2, history.Count);
        var latest = history[0];
        Assert.Equal(added!.Id, latest.Id);
        // For an outbound call, From is the account's username "201", the display name is the
        // third argument of InitiateCallAsync, and ending it ourselves gives UserHangup.
        Assert.Equal((CallDirection.Outbound, "02079460000", "Front desk", "201", false, CallEndReason.UserHangup),
            (latest.Direction, latest.ToNumber, latest.GetContactDisplayName(), latest.FromNumber, latest.IsMissed, latest.EndReason));
        Assert.True(history[1].IsMissed);
        Assert.Equal("07700900123", history[1].GetContactNumber());
        Assert.Null(calls.ActiveCall);
    }

    [Fact]
    public async Task UnregisteredAccountCannotPlaceACall()
    {
        using var host = new SharedHost();
        var account = await RegisteredAccountAsync(host);
        // The test relies on the service seeing this status change on the account it returned.
        account.RegistrationStatus = SipRegistrationStatus.Failed;

        await Assert.ThrowsAsync<InvalidOperationException>(() =>
            host.Get<ICallStateService>().InitiateCallAsync(account.Id, "02079460000"));
    }

    [Fact]
    public async Task EachAccountKeepsItsNewestHundredCalls()
    {
        using var host = new SharedHost();
        var calls = host.Get<ICallStateService>();
        Guid a = Guid.NewGuid(), b = Guid.NewGuid();
        var start = DateTime.UtcNow.AddDays(-1);
        // There are 102 records a minute apart, with ToNumber set to the index; with the cap, "0"
        // and "1" drop out, leaving "101" newest and "2" oldest.
        for (var i = 0; i < 102; i++)
        {
            await calls.AddCallRecordAsync(new CallRecord { Id = Guid.NewGuid(), AccountId = a, FromNumber = "1", ToNumber = $"{i}", StartTime = start.AddMinutes(i), EndTime = start.AddMinutes(i) });
        }
        // A single record for a second account shows that the first account's cap leaves it
        // untouched.
        await calls.AddCallRecordAsync(new CallRecord { Id = Guid.NewGuid(), AccountId = b, FromNumber = "1", ToNumber = "x", StartTime = start, EndTime = start });

        // The limit of 200 is above the cap, so a count of 100 comes from the cap and not from the
        // limit.
        var kept = await calls.GetCallHistoryForAccountAsync(a, 200);
        Assert.Equal(100, kept.Count);
        Assert.Equal(new[] { "101", "2" }, new[] { kept[0].ToNumber, kept[^1].ToNumber });
        Assert.Single(await calls.GetCallHistoryForAccountAsync(b));
    }
}
