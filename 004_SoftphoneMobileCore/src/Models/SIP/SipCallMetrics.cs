namespace Softphone.Mobile.Core.Models.SIP;

/// <summary>
/// Snapshot of the media metrics of an active call, as returned by
/// <c>ISipService.GetCallMetricsAsync</c>.
/// </summary>
public class SipCallMetrics
{
}
