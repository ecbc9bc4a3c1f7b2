using System;
using System.Collections.Generic;

namespace DataModels.EntityModels.Voice
{
	/// <summary>
	/// Serialised as a whole into HardwarePhone.PhoneSettingsJson; nothing here ties the Guid keys
	/// to existing HardwarePhoneLine rows.
	/// </summary>
	public class HardwarePhoneSettings
	{
		/// <summary>
		/// Keyed by HardwarePhoneLine.Id; a key appears at most once by dictionary rule.
		/// </summary>
		public Dictionary<Guid, HardwarePhoneLineSettings> Lines { get; set; } = new();
		/// <summary>
		/// Nothing here forces DefaultLineId to be one of the Lines keys.
		/// </summary>
		public Guid? DefaultLineId { get; set; }
		/// <summary>
		/// Kept separately from DectHandsets.Count, and the two are not synchronised here.
		/// </summary>
		public int DectHandsetCount { get; set; } = 0;

		/// <summary>
		/// DECT handset routing — one entry per handset. The provisioner
		/// renders this as per-handset config so each handset only sees /
		/// can place calls on the lines the customer assigned to it.
		/// </summary>
		public List<DectHandsetConfig> DectHandsets { get; set; } = new();
	}

	/// <summary>
	/// Per-line overrides; a null Label leaves the line without a custom label.
	/// </summary>
	public class HardwarePhoneLineSettings
	{
		public string? Label { get; set; }
	}

	/// <summary>
	/// One DECT handset's display name and per-line routing. Populated by
	/// the per-device settings page.
	/// </summary>
	public class DectHandsetConfig
	{
		/// <summary>The handset's number as registered with the base station.</summary>
		public int HandsetNumber { get; set; }

		/// <summary>Display label rendered on the handset's UI.</summary>
		public string Name { get; set; } = string.Empty;

		/// <summary>
		/// True if the customer actually uses this handset.
		/// </summary>
		public bool IsEnabled { get; set; } = true;

		/// <summary>
		/// One entry per phone line this handset is allowed to participate
		/// in. Lines not in this list don't appear in this handset's
		/// per-handset config.
		/// </summary>
		public List<DectHandsetLineConfig> Lines { get; set; } = new();
	}

	/// <summary>
	/// A single (handset, phone-line) routing decision.
	/// </summary>
	public class DectHandsetLineConfig
	{
		/// <summary>
		/// FK to <see cref="HardwarePhoneLine.Id"/>.
		/// </summary>
		public Guid HardwarePhoneLineId { get; set; }

		/// <summary>
		/// Inbound and outbound default to false, so a newly added line entry routes nothing until
		/// enabled.
		/// </summary>
		public bool EnabledForInbound { get; set; }
		public bool EnabledForOutbound { get; set; }

		/// <summary>
		/// When the handset places an outbound call without an explicit line,
		/// this line is the one it uses. At most one line should have this
		/// flag per handset.
		/// </summary>
		public bool IsDefaultOutbound { get; set; }
	}
}
