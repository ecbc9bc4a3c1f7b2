using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json;

namespace DataModels.EntityModels.Voice
{
	/// <summary>
	/// Stores MacAddress as given; lookups that compare MACs need NormalizeMac on both sides, since
	/// "AA:BB:..." and "aabb..." are different strings.
	/// </summary>
	public class HardwarePhone : Platform.Service
	{
		public string MacAddress { get; set; } = string.Empty;
		public string? SerialNumber { get; set; }

		[NotMapped]
		public string MacAddressFormatted => FormatMac(MacAddress);

		/// <summary>
		/// Strips ':', '-' and '.' separators and lowercases, e.g. "AA-BB-CC-DD-EE-FF" becomes
		/// "aabbccddeeff". Trim runs last, so inner spaces survive; a null mac throws.
		/// </summary>
		public static string NormalizeMac(string mac)
		{
			return mac.Replace(":", "").Replace("-", "").Replace(".", "").ToLower().Trim();
		}

		public static string FormatMac(string mac)
		{
			var clean = NormalizeMac(mac);
			// Input that is not 12 characters after normalising is returned normalised but
			// unformatted rather than rejected.
			if (clean.Length != 12) return clean;
			// Pairs the 12 characters into 6 octets, e.g. "aabbccddeeff" becomes
			// "aa:bb:cc:dd:ee:ff" (lowercase).
			return string.Join(":", Enumerable.Range(0, 6).Select(i => clean.Substring(i * 2, 2)));
		}

		// --- Hardware & Configuration ---
		public Guid? PhoneModelId { get; set; }
		public virtual PhoneModel? PhoneModel { get; set; }

		/// <summary>Username used for the authentication handshake with the provisioning server.</summary>
		public string? ProvisioningUsername { get; set; }

		/// <summary>Secret used for the authentication handshake with the provisioning server.</summary>
		public string? ProvisioningPassword { get; set; }

		/// <summary>
		/// Overwrites both existing credentials each time it is called; the username is the MAC
		/// exactly as stored, not normalised.
		/// </summary>
		public void GenerateProvisioningCredentials()
		{
			ProvisioningUsername = MacAddress;
			ProvisioningPassword = GenerateRandomPassword(24);
		}

		private static string GenerateRandomPassword(int length)
		{
			// 55 characters; the byte % 55 mapping is slightly uneven because 256 is not a
			// multiple of 55.
			const string chars = "ABCDEFGHJKLMNPQRSTUVWXYZabcdefghjkmnpqrstuvwxyz23456789"; // Avoid ambiguous characters
			return string.Create(length, chars, (span, c) =>
			{
				// One random byte per output character, taken from the cryptographic generator.
				var bytes = System.Security.Cryptography.RandomNumberGenerator.GetBytes(length);
				for (int i = 0; i < span.Length; i++)
					span[i] = c[bytes[i] % c.Length];
			});
		}

		/// <summary>
		/// Dynamic configuration for the physical handset (keys, layout, settings).
		/// </summary>
		[NotMapped]
		public HardwarePhoneSettings Settings
		{
			// An empty, whitespace-only or malformed PhoneSettingsJson yields default settings
			// instead of throwing, so a corrupt row reads as empty settings.
			get
			{
				if (string.IsNullOrWhiteSpace(PhoneSettingsJson)) return new HardwarePhoneSettings();
				try { return System.Text.Json.JsonSerializer.Deserialize<HardwarePhoneSettings>(PhoneSettingsJson, _settingsJsonOptions) ?? new HardwarePhoneSettings(); }
				catch (JsonException) { return new HardwarePhoneSettings(); }
			}
			// The setter serialises a whole new object; changing a property on the returned
			// Settings instance alone is never persisted, so callers must assign it back.
			set => PhoneSettingsJson = System.Text.Json.JsonSerializer.Serialize(value ?? new HardwarePhoneSettings(), _settingsJsonOptions);
		}

		/// <summary>
		/// Case-insensitive reading accepts JSON written with any property-name casing.
		/// </summary>
		private static readonly JsonSerializerOptions _settingsJsonOptions = new()
		{
			PropertyNameCaseInsensitive = true,
			WriteIndented = false
		};

		/// <summary>
		/// The specific driver class chosen for this phone.
		/// </summary>
		public string ProvisioningDriverClass { get; set; } = string.Empty;

		/// <summary>
		/// Backing column for Settings.
		/// </summary>
		public string PhoneSettingsJson { get; set; } = "{}";

		/// <summary>Last time the phone successfully requested its configuration.</summary>
		public DateTime? LastProvisionedAtUtc { get; set; }

		/// <summary>IP that the last provisioning request came from.</summary>
		public string? LastProvisionedFromIp { get; set; }

		/// <summary>
		/// The set of lines assigned to this handset, each pointing at the
		/// <c>CallingPoint</c> whose username is used as the SIP auth
		/// identity. One row = one appearance on the phone.
		/// </summary>
		public virtual ICollection<HardwarePhoneLine> PhoneLines { get; set; } = new List<HardwarePhoneLine>();
	}
}
