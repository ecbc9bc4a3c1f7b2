/*
 * Defines a hardware order that owns collections of lines and notes. Each line and note points
 * back to its order through a navigation property only, so EF keeps that key as a shadow property
 * rather than a declared field.
 */
using DataModels.EntityModels.Platform;
using DataModels.Enums;
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace DataModels.EntityModels.Commercial
{
    public class HardwareOrder
    {
        /// <summary>
        /// Integer key, whereas the line and note classes use Guid keys.
        /// </summary>
        public int Id { get; set; }
        public string? Reference { get; set; }
        public DateTime OrderDate { get; set; }
        public string? OrganisationOrderedByReference { get; set; }
        public string? OrganisationOrderedForReference { get; set; }
        public virtual OrderState OrderState { get; set; }

        /// <summary>
        /// Stored to four decimal places, as are the line amounts below, while OrderItem uses two.
        /// </summary>
        [Column(TypeName = "decimal(18, 4)")]
        public decimal ShippingCost { get; set; }
        /// <summary>
        /// With no ForeignKey attributes, these ids pair with their navigations through EF's
        /// navigation-name-plus-Id convention, so renaming either side breaks the link. OrderedById
        /// is a non-nullable Guid and so is required; OrderedForId may be null.
        /// </summary>
        public Guid OrganisationOrderedById { get; set; }
        public virtual Organisation? OrganisationOrderedBy { get; set; }
        public Guid? OrganisationOrderedForId { get; set; }
        public virtual Organisation? OrganisationOrderedFor { get; set; }
        public virtual ICollection<HardwareOrderLine> HardwareOrderLines { get; set; } = new List<HardwareOrderLine>();
        public virtual ICollection<HardwareOrderNote> OrderNotes { get; set; } = new List<HardwareOrderNote>();
    }

    public class HardwareOrderLine
    {
        public Guid Id { get; set; }
        public virtual HardwareOrder? HardwareOrder { get; set; }
        [Column(TypeName = "decimal(18, 4)")]
        public decimal NRC { get; set; }

        [Column(TypeName = "decimal(18, 4)")]
        public decimal MRC { get; set; }
    }

    public class HardwareOrderNote
    {
        public Guid Id { get; set; }
        public virtual HardwareOrder? HardwareOrder { get; set; }
        public string? Note { get; set; }
        /// <summary>
        /// Defaults to the UTC time the note object is created.
        /// </summary>
        public DateTime Timestamp { get; set; } = DateTime.UtcNow;
    }
}
