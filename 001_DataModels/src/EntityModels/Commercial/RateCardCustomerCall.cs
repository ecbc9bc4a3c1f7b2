/*
 * CustomerRateCard adds nothing to RateCard and only sits between it and CallRateCard.
 * CallRateCard adds an owning organisation, a markup percent, an active flag, entries and
 * organisation assignments.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;

namespace DataModels.EntityModels.Commercial
{
    public class CustomerRateCard : RateCard
    {
    }

    public class CallRateCard : CustomerRateCard
    {
        public Guid OrganisationId { get; set; }
        public virtual Organisation? Organisation { get; set; }

        /// <summary>
        /// decimal(5, 2) holds values up to 999.99, so a markup of 1000 percent or more cannot be
        /// stored.
        /// </summary>
        [Column(TypeName = "decimal(5, 2)")]
        public decimal? DefaultMarkupPercent { get; set; }

        public bool IsActive { get; set; } = true;

        public virtual ICollection<CallRateCardEntry> Entries { get; set; } = new List<CallRateCardEntry>();

        public virtual ICollection<OrganisationCallRateCard> OrganisationAssignments { get; set; } = new List<OrganisationCallRateCard>();
    }

}
