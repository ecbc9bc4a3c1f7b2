using DataModels.Enums;

namespace DataModels.EntityModels.Platform
{
    /// <summary>
    /// Top‑level "Carrier" entity. Holds common properties for all carrier types.
    /// Specific types (voice vs. data, etc.) are implemented as TPT derived classes.
    /// </summary>
    public abstract class Carrier
    {
        // ──────────────────────────────────────────────────────────────────────
        // Base carrier properties (shared by all carrier types)
        // ──────────────────────────────────────────────────────────────────────
        public Guid Id { get; set; }
        /// <summary>
        /// Code is the carrier's typed identifier and Name its display label. Carrier is abstract,
        /// so only the voice, connectivity and mobile subtypes are ever instantiated. IsActive
        /// defaults to true, so a new carrier is active unless the flag is cleared.
        /// </summary>
        public CarrierCode Code { get; set; }
        public string Name { get; set; } = null!;
        public string? LogoFilename { get; set; }
        public bool IsActive { get; set; } = true;

        // Navigation: all API integrations (CDR/CAPEX) defined for this carrier
        public virtual ICollection<CarrierApiIntegration> ApiIntegrations { get; set; } 
            = new List<CarrierApiIntegration>();

        // Navigation: credentials for this carrier
        public virtual ICollection<ApiCredential> ApiCredentials { get; set; }
            = new List<ApiCredential>();

        /// <summary>
        /// Counts only active integrations, and returns 0 when the collection is null. Integrations
        /// that were not loaded are not counted.
        /// </summary>
        public int GetApiIntegrationCount()
        {
            return ApiIntegrations?.Count(i => i.IsActive) ?? 0;
        }
    }
}
