/*
 * Holds a FreeSWITCH agent's health snapshot: responsiveness, version, uptime, call and channel
 * counts, rate figures and the active calls.
 */
using System;
using System.Collections.Generic;

namespace DataModels.ApiModels.FreeSwitchAgent
{
    /// <summary>
    /// Health status response from a FreeSWITCH agent
    /// </summary>
    public class FreeSwitchHealthResponse
    {
        public bool IsResponding { get; set; }
        public string Version { get; set; } = string.Empty;
        public long UptimeSeconds { get; set; }
        public int ActiveCalls { get; set; }
        public int ActiveChannels { get; set; }
        public int PeakCalls { get; set; }
        public long TotalCallsSinceStart { get; set; }
        public double CallsPerSecond { get; set; }
        public int ActiveRegistrations { get; set; }
        public int SessionsPerSecondLimit { get; set; }
        public int SessionsPerSecond { get; set; }
        /// <summary>
        /// Starts empty, so a health report with no active calls still has a list.
        /// </summary>
        public List<FreeSwitchCallInfo> ActiveCallsList { get; set; } = new List<FreeSwitchCallInfo>();
        /// <summary>
        /// Set to the current UTC time at construction; a deserialized payload that carries a
        /// timestamp overwrites it.
        /// </summary>
        public DateTime Timestamp { get; set; } = DateTime.UtcNow;
    }
}
