using System;

namespace DataModels.ApiModels.FunctionOrchestrator
{
    /// <summary>
    /// Response for orchestrator health check
    /// </summary>
    public class OrchestratorHealthResponse
    {
        /// <summary>
        /// Whether the orchestrator is healthy
        /// </summary>
        public bool Healthy { get; set; }
        
        /// <summary>
        /// Orchestrator version
        /// </summary>
        public string Version { get; set; } = string.Empty;
        
        /// <summary>
        /// Uptime in seconds
        /// </summary>
        public long UptimeSeconds { get; set; }
        
        /// <summary>
        /// System resource utilization
        /// </summary>
        public ResourceUtilization SystemResources { get; set; } = new();
        
        /// <summary>
        /// Summary of app statuses
        /// </summary>
        public AppStatusSummary AppsSummary { get; set; } = new();
        
        /// <summary>
        /// Timestamp of this health check
        /// </summary>
        public DateTime Timestamp { get; set; } = DateTime.UtcNow;
    }
}
