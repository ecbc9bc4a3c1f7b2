using System.Text.RegularExpressions;
using DataModels.ApiModels.SoftPhone;

namespace Softphone.Desktop.Platforms.Windows
{
    /// <summary>
    /// Extracts protocol activation arguments for the desktop softphone. Two kinds:
    ///   • tel:+15551234567 → the bare phone-number digits for dial prefill.
    ///   • beacon:// provisioning deep link → the raw URI when BeaconProvisioningUri accepts it.
    /// A missing/invalid arg yields null.
    /// </summary>
    public static class ProtocolActivationHandler
    {
        /// <summary>
        /// Parses a tel: URI and extracts the phone number
        /// </summary>
        /// <param name="uri">The tel: URI to parse</param>
        /// <returns>Phone number or null if invalid</returns>
        public static string? ParseTelUri(string uri)
        {
            // Null, empty or blank input gives null, with no exception.
            if (string.IsNullOrWhiteSpace(uri))
                return null;

            // Remove tel: prefix (case-insensitive)
            if (uri.StartsWith("tel:", StringComparison.OrdinalIgnoreCase))
            {
                uri = uri.Substring(4);
            }

            // Handle additional URI segments (e.g., tel:+15551234567;ext=123)
            int semicolonIndex = uri.IndexOf(';');
            // With the check > 0, a leading ';' leaves the string whole and the parameters are not
            // removed.
            if (semicolonIndex > 0)
            {
                uri = uri.Substring(0, semicolonIndex);
            }

            // Remove all non-digit characters except '+'
            string cleanedNumber = Regex.Replace(uri, @"[^\d+]", "");

            if (string.IsNullOrWhiteSpace(cleanedNumber))
                return null;

            // At minimum, should have some digits
            if (!cleanedNumber.Any(char.IsDigit))
                return null;

            return cleanedNumber;
        }

        /// <summary>
        /// Extracts a beacon:// provisioning deep link passed as the activation arg.
        /// Returns the raw URI only when BeaconProvisioningUri.TryParseDeepLink accepts it.
        /// </summary>
        public static string? ParseBeaconUri(string uri)
            => BeaconProvisioningUri.TryParseDeepLink(uri, out var raw) ? raw : null;

        /// <summary>
        /// Checks if the given URI is a tel: protocol URI
        /// </summary>
        public static bool IsTelUri(string uri)
        {
            return !string.IsNullOrWhiteSpace(uri) &&
                   uri.StartsWith("tel:", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Checks whether the activation arg is a beacon:// provisioning deep link.
        /// </summary>
        public static bool IsBeaconUri(string uri) => BeaconProvisioningUri.IsBeaconUri(uri);
    }
}
