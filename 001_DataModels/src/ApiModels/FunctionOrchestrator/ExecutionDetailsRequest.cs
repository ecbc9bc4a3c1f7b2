using System;

namespace DataModels.ApiModels.FunctionOrchestrator
{
    /// <summary>
    /// Request to get execution details
    /// </summary>
    public class ExecutionDetailsRequest
    {
        /// <summary>
        /// The app ID
        /// </summary>
        public Guid AppId { get; set; }
        
        /// <summary>
        /// Execution ID
        /// </summary>
        public Guid ExecutionId { get; set; }
    }
    
    /// <summary>
    /// Response for execution details
    /// </summary>
    public class ExecutionDetailsResponse
    {
        /// <summary>
        /// The app ID
        /// </summary>
        public Guid AppId { get; set; }
        
        /// <summary>
        /// Whether the execution was found
        /// </summary>
        public bool Found { get; set; }
        
        /// <summary>
        /// Execution record
        /// </summary>
        public FunctionExecutionRecord Execution { get; set; } = new();
    }
}
