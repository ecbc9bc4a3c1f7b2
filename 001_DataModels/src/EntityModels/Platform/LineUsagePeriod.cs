using System;
using System.Collections.Generic;
using DataModels.EntityModels.Platform.CallingPoints;

namespace DataModels.EntityModels.Platform
{
    /// <summary>
    /// Tracks monthly call usage for a single line/CallingPoint.
    /// </summary>
    public class LineUsagePeriod
    {
        /// <summary>
        /// Periods for one line are told apart only by PeriodStart and PeriodEnd. Nothing here
        /// stops overlapping periods, so a lookup by date can match more than one row.
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// The line this usage period belongs to.
        /// </summary>
        public Guid CallingPointId { get; set; }

        /// <summary>
        /// Minutes are tracked per destination group in Allowances and not on the period, so a
        /// period with no allowances records no usage at all.
        /// </summary>
        public virtual CallingPoint CallingPoint { get; set; }

        /// <summary>
        /// Start of the usage period.
        /// </summary>
        public DateTime PeriodStart { get; set; }

        /// <summary>
        /// End of the usage period.
        /// </summary>
        public DateTime PeriodEnd { get; set; }

        /// <summary>
        /// Per-destination-group allowances for this period.
        /// </summary>
        public virtual ICollection<LineUsageAllowance> Allowances { get; set; } = new List<LineUsageAllowance>();

        /// <summary>
        /// Timestamp when the period was created.
        /// </summary>
        public DateTime CreatedAt { get; set; } = DateTime.UtcNow;

        /// <summary>
        /// Timestamp when the period record was last modified.
        /// </summary>
        public DateTime? ModifiedAtUtc { get; set; }
    }
}
