using DataModels.ApiModels.SoftPhone;
using Softphone.Shared.Models;

namespace Softphone.Shared.ViewModels;

/// <summary>One row of the call history list.</summary>
public class CallHistoryItemViewModel
{
    public CallRecord CallRecord { get; }

    public CallHistoryItemViewModel(CallRecord callRecord)
    {
        CallRecord = callRecord;
    }

    public string ContactName => CallRecord.GetContactDisplayName();
    public string PhoneNumber => CallRecord.GetContactNumber();
    public string AccountName => CallRecord.AccountName;
    public bool IsMissed => CallRecord.IsMissed;
    public bool IsAnswered => CallRecord.AnsweredTime.HasValue;
    public string CallTime => CallRecord.StartTime.ToLocalTime().ToString("HH:mm");
    public string DurationFormatted => CallRecord.Duration.ToString(CallRecord.Duration.TotalHours >= 1 ? @"h\:mm\:ss" : @"m\:ss");

    public string DirectionIcon => IsMissed
        ? "icon_call_missed"
        : CallRecord.Direction == CallDirection.Inbound ? "icon_call_received" : "icon_call_made";
}

/// <summary>The call history rows of one day bucket ("Today", "Yesterday", ...).</summary>
public class CallHistoryGroup : System.Collections.ObjectModel.ObservableCollection<CallHistoryItemViewModel>
{
    public string DateGrouping { get; }

    public CallHistoryGroup(string dateGrouping)
    {
        DateGrouping = dateGrouping;
    }
}

/// <summary>A call history filter: a direction, or missed calls only, or all.</summary>
public class FilterOption
{
    public string Name { get; set; } = string.Empty;
    public CallDirection? Value { get; set; }
    public bool IsMissedFilter { get; set; }
}
