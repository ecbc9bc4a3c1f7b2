using System;
using System.Text.Json;
namespace DataModels.EntityModels.Voice
{
	public class HardwarePhoneLine
	{
		/// <summary>
		/// Each row is one line appearance on the parent handset.
		/// </summary>
		public Guid Id { get; set; }

		public Guid HardwarePhoneId { get; set; }
		public virtual HardwarePhone HardwarePhone { get; set; } = null!;

		/// <summary>
		/// The registration this line uses — its <c>Username</c>
		/// is the per-endpoint SIP AUTH username.
		/// </summary>
		public Guid CallingPointId { get; set; }
		/// <summary>
		/// The same CallingPoint can be referenced by lines on several handsets; nothing here
		/// prevents it.
		/// </summary>
		public virtual DataModels.EntityModels.Platform.CallingPoints.CallingPoint CallingPoint { get; set; } = null!;

		/// <summary>Display order for handset soft-keys (1, 2, 3...).</summary>
		public int LineNumber { get; set; }

		/// <summary>
		/// Nullable and unparsed here, unlike the handset's PhoneSettingsJson.
		/// </summary>
		public string? LineSettingsJson { get; set; } = "{}";

		/// <summary>
		/// Defaults to the time the object is constructed, not the time it is saved.
		/// </summary>
		public DateTime CreatedAtUtc { get; set; } = DateTime.UtcNow;
		public DateTime? ModifiedAtUtc { get; set; }
	}
}
