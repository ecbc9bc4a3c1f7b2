using System;

namespace DataModels.EntityModels.Commercial
{
    /// <summary>
    /// Assigns a call rate card to an organisation with delegation tracking.
    /// </summary>
    public class OrganisationCallRateCard
    {
        public Guid Id { get; set; }

        public Guid OrganisationId { get; set; }
        public virtual Organisation? Organisation { get; set; }

        public Guid CallRateCardId { get; set; }
        public virtual CallRateCard? CallRateCard { get; set; }

        public Guid? AssignedByOrganisationId { get; set; }
        public virtual Organisation? AssignedByOrganisation { get; set; }

        public DateTime AssignedAtUtc { get; set; } = DateTime.UtcNow;
    }
}
