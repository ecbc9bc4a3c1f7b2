using System;

namespace DataModels.ApiModels.FunctionOrchestrator
{
    /// <summary>
    /// Message published to RabbitMQ when a timer trigger is due
    /// </summary>
    public class TimerTriggerMessage
    {
        /// <summary>
        /// ID of the function app
        /// </summary>
        public Guid FunctionAppId { get; set; }
        
        /// <summary>
        /// Name of the function
        /// </summary>
        public string FunctionName { get; set; } = string.Empty;
        
        /// <summary>
        /// Scheduled trigger time
        /// </summary>
        public DateTime ScheduledTimeUtc { get; set; }
        
        /// <summary>
        /// Next scheduled time
        /// </summary>
        public DateTime? NextScheduledTimeUtc { get; set; }
        
        /// <summary>
        /// Schedule expression
        /// </summary>
        public string Schedule { get; set; } = string.Empty;
        
        /// <summary>
        /// Whether this is a scheduled past due execution
        /// </summary>
        public bool IsPastDue { get; set; }
        
        /// <summary>
        /// Execution ID for tracing
        /// </summary>
        public Guid ExecutionId { get; set; }
        
        /// <summary>
        /// Timestamp when this trigger was published
        /// </summary>
        public DateTime PublishedAtUtc { get; set; }
    }
}
