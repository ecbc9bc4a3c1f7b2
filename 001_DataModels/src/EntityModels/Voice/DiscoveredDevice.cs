using System;

namespace DataModels.EntityModels.Voice
{
    /// <summary>
    /// A VoIP endpoint that has announced itself via vendor discovery but
    /// hasn't been adopted into the platform yet.
    ///
    /// Rows are keyed by MAC; FirstSeen/LastSeen track sightings and the
    /// metadata reflects whatever the latest packet contained. Adoption
    /// promotes the device to a HardwarePhone and marks this row Adopted.
    ///
    /// Kept separate from HardwarePhone because discovered devices are
    /// temporary observations, while adopted phones are long-lived records.
    /// </summary>
    public class DiscoveredDevice
    {
        /// <summary>
        /// MacAddress, not Id, is the unique key; Id is the row's own identifier.
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>Formatted MAC for convenience (AA:BB:CC:DD:EE:FF).</summary>
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public string MacAddressFormatted => DataModels.EntityModels.Voice.HardwarePhone.FormatMac(MacAddress);

        // ---- Identity / metadata from the discovery packet ----
        public string SerialNumber { get; set; }
        /// <summary>
        /// Vendor, model, firmware and IP are overwritten from the latest discovery packet, so they
        /// describe the most recent sighting only.
        /// </summary>
        public string Vendor { get; set; }
        public string Model { get; set; }
        public string FirmwareVersion { get; set; }
        public string LastSeenIp { get; set; }

        // ---- Sighting timestamps ----
        public DateTime FirstSeenUtc { get; set; }
        /// <summary>
        /// FirstSeenUtc is set once per MAC while LastSeenUtc moves forward with each sighting.
        /// </summary>
        public DateTime LastSeenUtc { get; set; }

        /// <summary>
        /// When an operator promoted this to a HardwarePhone. Null until then.
        /// </summary>
        public DateTime? AdoptedAtUtc { get; set; }

        /// <summary>FK to the HardwarePhone this was adopted into. Null until adoption.</summary>
        public Guid? AdoptedHardwarePhoneId { get; set; }
        /// <summary>
        /// Set together with AdoptedAtUtc; IsAdopted looks only at the timestamp, so a row with a
        /// phone id and no timestamp still reads as not adopted.
        /// </summary>
        public virtual HardwarePhone AdoptedHardwarePhone { get; set; }

        /// <summary>True when an operator has promoted this device.</summary>
        public bool IsAdopted => AdoptedAtUtc.HasValue;

        /// <summary>The device's MAC address — the unique key of this table.</summary>
        public string MacAddress { get; set; } = string.Empty;
    }
}
