/*
 * Maps a physical datacentre to an entity with a Guid key, two required length-capped names, a
 * platform region and the servers it hosts, whose list starts empty.
 */
using System.ComponentModel.DataAnnotations;
using System.Collections.Generic;
using DataModels.Enums;
using System;

namespace DataModels.EntityModels.Platform
{
    /// <summary>
    /// Represents a physical datacentre facility hosting servers and network infrastructure.
    /// </summary>
    public class Datacentre
    {
        [Key]
        public Guid Id { get; set; }

        [Required]
        [MaxLength(100)]
        public string DisplayName { get; set; } = string.Empty;

        [Required]
        [MaxLength(200)]
        public string FacilityName { get; set; } = string.Empty;

        /// <summary>
        /// Required on a non-nullable enum always passes validation, because an unset value is the
        /// enum default, not null.
        /// </summary>
        [Required]
        public PlatformRegion PlatformRegion { get; set; }

        // Navigation properties
        public virtual ICollection<Server> Servers { get; set; } = new List<Server>();
    }
}
