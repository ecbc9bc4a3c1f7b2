using DataModels.EntityModels.Commercial;
using System;
using System.ComponentModel.DataAnnotations;
using DataModels.EntityModels.Platform.Acs;

namespace DataModels.EntityModels.Platform
{
    /// <summary>
    /// Represents a customer's fixed Customer Premises Equipment (CPE) router,
    /// typically connected to a broadband line.
    /// </summary>
    public class CpeRouter
    {
        /// <summary>
        /// Plain Guid key. The optional line and SIM foreign keys let a CPE exist with no broadband
        /// line or SIM attached.
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>Human-readable display label for this CPE router.</summary>
        [Required]
        [MaxLength(200)]
        public string Name { get; set; } = string.Empty;

        /// <summary>The organisation that owns and manages this CPE device.</summary>
        [Required]
        public Guid OrganisationId { get; set; }

        /// <summary>The broadband line this CPE router is connected through. Optional.</summary>
        public Guid? BroadbandLineId { get; set; }

        /// <summary>The primary SIM/mobile connection on this CPE router. Optional.</summary>
        public Guid? PrimarySimId { get; set; }

        /// <summary>The secondary SIM/mobile connection on this CPE router (dual-SIM / multi-IMSI). Optional.</summary>
        public Guid? SecondarySimId { get; set; }

        /// <summary>Whether this CPE router is currently active and in service.</summary>
        public bool IsActive { get; set; } = true;

        /// <summary>Optional free-text description or notes about this CPE router (e.g. hardware invoice ref, PO number).</summary>
        [MaxLength(500)]
        public string? Description { get; set; }

        /// <summary>
        /// CreatedByUserId and ModifiedByUserId are nullable, so rows created by background
        /// processes can have no user recorded.
        /// </summary>
        public DateTime CreatedAtUtc { get; set; } = DateTime.UtcNow;
        public string? CreatedByUserId { get; set; }
        public DateTime? ModifiedAtUtc { get; set; }
        public string? ModifiedByUserId { get; set; }

        // Navigation properties
        public virtual Organisation Organisation { get; set; }
        public virtual BroadbandLine BroadbandLine { get; set; }
        /// <summary>
        /// PrimarySim and SecondarySim both point to Sim, so the mapping has to name which foreign
        /// key backs which navigation.
        /// </summary>
        public virtual Sim PrimarySim { get; set; }
        public virtual Sim SecondarySim { get; set; }
        /// <summary>
        /// No foreign key property sits on this side, so the link to AcsDevice is held by the
        /// AcsDevice row.
        /// </summary>
        public virtual AcsDevice AcsDevice { get; set; }
    }
}
