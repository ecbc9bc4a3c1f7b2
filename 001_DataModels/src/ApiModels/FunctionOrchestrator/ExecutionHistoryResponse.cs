using System;
using System.Collections.Generic;

namespace DataModels.ApiModels.FunctionOrchestrator
{
    /// <summary>
    /// Response for execution history
    /// </summary>
    public class ExecutionHistoryResponse
    {
        /// <summary>
        /// The app ID
        /// </summary>
        public Guid AppId { get; set; }
        
        /// <summary>
        /// Name of the function
        /// </summary>
        public string FunctionName { get; set; }
        
        /// <summary>
        /// Total number of executions
        /// </summary>
        public int TotalExecutions { get; set; }
        
        /// <summary>
        /// Number of executions returned
        /// </summary>
        public int ReturnedExecutions { get; set; }
        
        /// <summary>
        /// Execution history records
        /// </summary>
        public List<FunctionExecutionRecord> Executions { get; set; } = new();
        
        /// <summary>
        /// Statistics for the function over the time period
        /// </summary>
        public ExecutionStatistics Statistics { get; set; }
    }
}
