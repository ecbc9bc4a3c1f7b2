/*
 * Describes one active FreeSWITCH call: identifiers, caller and destination, codec and remote
 * endpoint, timing, current application, and hold and recording flags. FreeSwitchHealthResponse
 * carries a list of these.
 */
using System;

namespace DataModels.ApiModels.FreeSwitchAgent
{
    /// <summary>
    /// Information about an active FreeSWITCH call
    /// </summary>
    public class FreeSwitchCallInfo
    {
        /// <summary>
        /// Like every string here, it defaults to empty rather than null, so an unset value reads
        /// as "".
        /// </summary>
        public string Uuid { get; set; } = string.Empty;
        public string Direction { get; set; } = string.Empty;
        public string CallState { get; set; } = string.Empty;
        public string ChannelState { get; set; } = string.Empty;
        public string CallerIdNumber { get; set; } = string.Empty;
        public string CallerIdName { get; set; } = string.Empty;
        public string DestinationNumber { get; set; } = string.Empty;
        public string SipCallId { get; set; } = string.Empty;
        public string Codec { get; set; } = string.Empty;
        public string RemoteIp { get; set; } = string.Empty;
        public int RemotePort { get; set; }
        /// <summary>
        /// The nullable times let an unset value stand apart from any real time, unlike the int
        /// counters below, which read 0 when unset.
        /// </summary>
        public DateTime? CreatedTime { get; set; }
        public DateTime? AnsweredTime { get; set; }
        public int DurationSeconds { get; set; }
        public int BillableSeconds { get; set; }
        public string Application { get; set; } = string.Empty;
        public string ApplicationData { get; set; } = string.Empty;
        public bool IsOnHold { get; set; }
        public bool IsRecording { get; set; }
    }
}
