using System;
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Identity;
using DataModels.EntityModels.Commercial;
using DataModels.EntityModels.Platform.CallingPoints;

namespace DataModels.EntityModels.Platform
{
    /// <summary>
    /// Assigns a MobileAppLine to a specific mobile device.
    /// Many-to-many join entity allowing multiple lines per device.
    /// </summary>
    public class MobileDeviceLine
    {
        /// <summary>
        /// Nothing here stops the same line from being assigned to one device twice, or more than
        /// one IsDefaultLine from being set per device; both need a check in the saving code or a
        /// database index.
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>Foreign key to the MobileDevice.</summary>
        public Guid MobileDeviceId { get; set; }
        public virtual MobileDevice MobileDevice { get; set; }

        /// <summary>Foreign key to the MobileAppLine being assigned to this device.</summary>
        public Guid MobileAppLineId { get; set; }
        public virtual MobileAppLine MobileAppLine { get; set; }

        /// <summary>Whether this is the default line for outbound calls from this device.</summary>
        public bool IsDefaultLine { get; set; } = false;

        /// <summary>Display order in UI (for sorting available lines).</summary>
        public int DisplayOrder { get; set; } = 0;

        /// <summary>Whether this line is enabled for this device.</summary>
        public bool IsEnabled { get; set; } = true;

        /// <summary>Per-line settings (JSON) - e.g. notification preferences, DND.</summary>
        public string? CustomSettings { get; set; }

        /// <summary>Timestamp when this line was assigned to the device.</summary>
        public DateTime AddedAtUtc { get; set; } = DateTime.UtcNow;

        /// <summary>Timestamp of most recent call using this line on this device.</summary>
        public DateTime? LastUsedUtc { get; set; }

        /// <summary>Total outbound call count using this line on this device.</summary>
        public int OutboundCallCount { get; set; } = 0;

        /// <summary>Total inbound call count received on this line on this device.</summary>
        public int InboundCallCount { get; set; } = 0;
    }
}
