/*
 * Base rate card with name, reference, audit and soft-delete fields; RateCardUpstream extends it
 * with a carrier, an Active flag and call rate card entries.
 */
using DataModels.EntityModels.Platform;
using System;
using System.Collections.Generic;

namespace DataModels.EntityModels.Commercial
{
    public class RateCard
    {
        public Guid Id { get; set; }
        public string Name { get; set; } = string.Empty;
        public string Reference { get; set; } = string.Empty;
        public DateTime CreatedAtUtc { get; set; } = DateTime.UtcNow;
        public bool IsDeleted { get; set; } = false;
        public string? CreatedByUserId { get; set; }
        public DateTime? ModifiedAtUtc { get; set; }
        public string? ModifiedByUserId { get; set; }
        public DateTime? DeletedAtUtc { get; set; }
    }
    /// <summary>
    /// Its Active flag is separate from IsActive on CallRateCard, a subclass in another branch of
    /// RateCard.
    /// </summary>
    public class RateCardUpstream : RateCard
    {
        public virtual Carrier? Carrier { get; set; }
        public bool Active { get; set; }

        public virtual ICollection<CallRateCardEntry> CallRateCardEntries { get; set; } = new List<CallRateCardEntry>();
    }
}
