using System;
using DataModels.EntityModels.Commercial;
using DataModels.EntityModels.Platform.CallingPoints;

namespace DataModels.EntityModels.Platform
{
    /// <summary>
    /// Per-destination-group minute allowance for a given usage period.
    /// </summary>
    public class LineUsageAllowance
    {
        /// <summary>
        /// AllowedMinutes and UsedMinutes are stored while RemainingMinutes is computed on read, so
        /// only the two stored counts need updating.
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// The usage period this allowance belongs to.
        /// </summary>
        public Guid LineUsagePeriodId { get; set; }

        public virtual LineUsagePeriod LineUsagePeriod { get; set; }

        /// <summary>
        /// The destination group this allowance applies to.
        /// </summary>
        public Guid DestinationGroupId { get; set; }

        /// <summary>
        /// Minutes are whole numbers, so any rounding of call seconds into minutes happens before
        /// UsedMinutes is written.
        /// </summary>
        public virtual DestinationGroup DestinationGroup { get; set; }

        /// <summary>
        /// Total allowed minutes in this period.
        /// </summary>
        public int AllowedMinutes { get; set; }

        /// <summary>
        /// Minutes consumed so far in this period.
        /// </summary>
        public int UsedMinutes { get; set; }

        /// <summary>
        /// Minutes remaining (allowed - used). Computed from AllowedMinutes and UsedMinutes.
        /// </summary>
        public int RemainingMinutes => Math.Max(0, AllowedMinutes - UsedMinutes);
    }
}
