using System;
using System.Collections.Generic;

namespace DataModels.ApiModels.FunctionOrchestrator
{
    /// <summary>
    /// Response for function app status
    /// </summary>
    public class FunctionAppStatusResponse
    {
        /// <summary>
        /// The app ID
        /// </summary>
        public Guid AppId { get; set; }
        
        /// <summary>
        /// Name of the app
        /// </summary>
        public string Name { get; set; } = string.Empty;
        
        /// <summary>
        /// Version of the app
        /// </summary>
        public string Version { get; set; } = string.Empty;
        
        /// <summary>
        /// Current status
        /// </summary>
        public AppStatus Status { get; set; }
        
        /// <summary>
        /// Status as text
        /// </summary>
        public string StatusText { get; set; } = string.Empty;
        
        /// <summary>
        /// Process ID if running
        /// </summary>
        public int? ProcessId { get; set; }
        
        /// <summary>
        /// Start time if running
        /// </summary>
        public DateTime? StartedAt { get; set; }
        
        /// <summary>
        /// Uptime in seconds if running
        /// </summary>
        public long? UptimeSeconds { get; set; }
        
        /// <summary>
        /// Memory usage in bytes
        /// </summary>
        public long? MemoryUsageBytes { get; set; }
        
        /// <summary>
        /// Memory usage in megabytes
        /// </summary>
        public double? MemoryUsageMB { get; set; }
        
        /// <summary>
        /// Last heartbeat time
        /// </summary>
        public DateTime? LastHeartbeat { get; set; }
        
        /// <summary>
        /// Number of crashes
        /// </summary>
        public int CrashCount { get; set; }
        
        /// <summary>
        /// Last crash time
        /// </summary>
        public DateTime? LastCrashAt { get; set; }
        
        /// <summary>
        /// Functions registered by this app
        /// </summary>
        public List<RegisteredFunction> RegisteredFunctions { get; set; } = new();
        
        /// <summary>
        /// Total executions
        /// </summary>
        public long TotalExecutions { get; set; }
        
        /// <summary>
        /// Recent execution stats (for health display)
        /// </summary>
        public ExecutionStatistics? RecentStats { get; set; }
        
        /// <summary>
        /// Deployment path
        /// </summary>
        public string DeploymentPath { get; set; } = string.Empty;
    }
    
    /// <summary>
    /// Response for listing all function apps
    /// </summary>
    public class FunctionAppListResponse
    {
        /// <summary>
        /// List of function app summaries
        /// </summary>
        public List<FunctionAppSummary> Apps { get; set; } = new();
        
        /// <summary>
        /// Total number of apps
        /// </summary>
        public int TotalApps { get; set; }
        
        /// <summary>
        /// Number running
        /// </summary>
        public int RunningApps { get; set; }
        
        /// <summary>
        /// Number stopped
        /// </summary>
        public int StoppedApps { get; set; }
        
        /// <summary>
        /// Number in failed state
        /// </summary>
        public int FailedApps { get; set; }
        
        /// <summary>
        /// Number unhealthy
        /// </summary>
        public int UnhealthyApps { get; set; }
    }
    
    /// <summary>
    /// Summary of a function app
    /// </summary>
    public class FunctionAppSummary
    {
        /// <summary>
        /// App ID
        /// </summary>
        public Guid AppId { get; set; }
        
        /// <summary>
        /// App name
        /// </summary>
        public string Name { get; set; } = string.Empty;
        
        /// <summary>
        /// Version
        /// </summary>
        public string Version { get; set; } = string.Empty;
        
        /// <summary>
        /// Status
        /// </summary>
        public AppStatus Status { get; set; }
        
        /// <summary>
        /// Status text
        /// </summary>
        public string StatusText { get; set; } = string.Empty;
        
        /// <summary>
        /// Uptime in seconds
        /// </summary>
        public long? UptimeSeconds { get; set; }
        
        /// <summary>
        /// Memory usage in MB
        /// </summary>
        public double? MemoryUsageMB { get; set; }
        
        /// <summary>
        /// Number of registered functions
        /// </summary>
        public int FunctionCount { get; set; }
        
        /// <summary>
        /// Success rate percentage
        /// </summary>
        public double? SuccessRate { get; set; }
    }
}
