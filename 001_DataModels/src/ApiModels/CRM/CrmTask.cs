using System;

namespace DataModels.ApiModels.CRM
{
    /// <summary>
    /// Task to be synced to CRM system
    /// </summary>
    public class CrmTask
    {
        /// <summary>
        /// Unlike CrmCallActivity, a task always needs a contact, so this is not nullable.
        /// </summary>
        public string ContactId { get; set; }

        public string Title { get; set; }

        public string? Description { get; set; }

        /// <summary>
        /// A task may have no due date.
        /// </summary>
        public DateTime? DueDate { get; set; }

        public string? Priority { get; set; } // high, medium, low

        public string? TaskType { get; set; } // follow-up, callback, etc.
    }
}
