using DataModels.EntityModels.Commercial;
using DataModels.Enums;
using System;

namespace DataModels.EntityModels.Platform
{
    /// <summary>
    /// Tracks which transport-class lifecycle driver instance is configured for a carrier's API.
    /// Each carrier has at most one active API integration per ApiType.
    /// </summary>
    public class CarrierApiIntegration
    {
        public Guid Id { get; set; }

        // --- Carrier (the line owner; billing provider and node network may also be this carrier) ---
        public Guid CarrierId { get; set; }
        public virtual Carrier Carrier { get; set; }

        // --- Transport class ---
        public CarrierApiType ApiType { get; set; }

        /// <summary>
        /// Assembly-qualified name of the ICarrierDriver C# class implementing this carrier's lifecycle operations.
        /// e.g. "MyCarrierLibrary.Drivers.MyCarrierApi"
        /// </summary>
        public string DriverClass { get; set; }
        /// <summary>
        /// Organisation on whose behalf the driver calls the carrier's API, paired with the
        /// optional service account credential below.
        /// </summary>
        public Guid OrganisationId { get; set; }
        public virtual Organisation Organisation { get; set; }

        /// <summary>
        /// Portal service account used on behalf of this organisation when calling the carrier's API.
        /// Null if no service account has been linked yet.
        /// </summary>
        public Guid? CredentialId { get; set; }
        public virtual ApiCredential Credential { get; set; }

        /// <summary>
        /// Only active rows count toward the one-integration-per-ApiType rule described above; an
        /// inactive row can stay alongside a new active one.
        /// </summary>
        public bool IsActive { get; set; } = true;
        public DateTime CreatedAtUtc { get; set; } = DateTime.UtcNow;
        public DateTime? ModifiedAtUtc { get; set; }

        /// <summary>
        /// Returns only the last dot-separated segment of DriverClass, or "Unknown Driver" when it
        /// is null or empty. For "MyCarrierLibrary.Drivers.MyCarrierApi" this yields
        /// "MyCarrierApi".
        /// </summary>
        public string GetDriverDisplayName()
        {
            if (string.IsNullOrEmpty(DriverClass))
                return "Unknown Driver";

            // Get just the class name (last segment after the last dot)
            var parts = DriverClass.Split('.');
            // Split always returns at least one element, so the fallback branch never runs; a
            // value with no dot comes back whole.
            return parts.Length > 0 ? parts[parts.Length - 1] : DriverClass;
        }
    }
}
