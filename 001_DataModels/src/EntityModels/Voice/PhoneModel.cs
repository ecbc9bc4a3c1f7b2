using System;
using System.Collections.Generic;

namespace DataModels.EntityModels.Voice
{
	/// <summary>
	/// Capability catalogue for a handset model, shared by many HardwarePhone rows.
	/// </summary>
	public class PhoneModel
	{
		public Guid Id { get; set; }
		public string Manufacturer { get; set; } = string.Empty;
		public string ModelNumber { get; set; } = string.Empty;
		public string DisplayName { get; set; } = string.Empty;
		/// <summary>
		/// Capacity limits such as lines, DECT handsets and quick keys are not enforced by this
		/// class.
		/// </summary>
		public int MaxLines { get; set; } = 1;
		public bool HasColorScreen { get; set; } = false;
		public bool HasBluetooth { get; set; } = false;
		public bool HasWifi { get; set; } = false;
		public int MaxDectHandsets { get; set; } = 0;
		public int MaxQuickKeys { get; set; } = 8;
		public bool QuickKeysSupportBlf { get; set; } = false;
		/// <summary>
		/// Driver offered by default for phones of this model; each phone keeps its own
		/// ProvisioningDriverClass.
		/// </summary>
		public string DefaultProvisioningDriverClass { get; set; } = string.Empty;

		/// <summary>
		/// Driver-specific identifier used by vendor cloud APIs to pick a
		/// firmware set (e.g. "T46U-PoE", "T54W", "W73P"). Null for drivers
		/// that don't have a separate vendor-cloud API.
		/// </summary>
		public string? ExternalModelId { get; set; }

		/// <summary>
		/// Inverse of HardwarePhone.PhoneModelId.
		/// </summary>
		public virtual ICollection<HardwarePhone> HardwarePhones { get; set; } = new List<HardwarePhone>();
	}
}
