using System.Linq;
using System.Text.RegularExpressions;

namespace DataModels.Tools
{
    /// <summary>
    /// Utility class for UK postcode validation and manipulation.
    /// Format: XX#A #AA or XX# #AA (Area, District, Sector)
    /// </summary>
    public static class PostcodeTools
    {
        /// <summary>
        /// Both parts are captured with optional whitespace between them, and the match ignores
        /// case.
        /// </summary>
        private static readonly Regex PostcodePattern = new Regex(
            @"^([A-Z]{1,2}\d{1,2}[A-Z]?)\s*(\d[A-Z]{2})$",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>
        /// The outward part is one or two letters, one or two digits, then an optional letter.
        /// "SW1A", "M1" and "SW10" all fit.
        /// </summary>
        private static readonly Regex OutwardCodePattern = new Regex(
            @"^[A-Z]{1,2}\d{1,2}[A-Z]?$",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>
        /// The inward part is exactly a digit followed by two letters, such as "1AA".
        /// </summary>
        private static readonly Regex InwardCodePattern = new Regex(
            @"^\d[A-Z]{2}$",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>
        /// Normalizes a postcode to standard format (uppercase with space).
        /// </summary>
        /// <param name="postcode">The postcode to normalize</param>
        /// <returns>Normalized postcode (e.g., "SW1A 1AA") or empty string if invalid</returns>
        public static string Normalize(string postcode)
        {
            // Whitespace-only input is treated like null and gives an empty result.
            if (string.IsNullOrWhiteSpace(postcode))
                return string.Empty;

            // Remove all spaces and convert to uppercase
            string cleaned = new string(postcode.Where(c => !char.IsWhiteSpace(c)).ToArray()).ToUpperInvariant();

            // Valid postcodes are 5-7 characters (e.g., "M1 1AA", "SW1A 1AA")
            if (cleaned.Length < 5 || cleaned.Length > 7)
                return string.Empty;

            // Inward code is always 3 characters at the end
            string inward = cleaned.Substring(cleaned.Length - 3);
            // The split is made by position from the end, so the input may have any spacing or
            // none. For example, "sw1a1aa" splits into "SW1A" and "1AA".
            string outward = cleaned.Substring(0, cleaned.Length - 3);

            // Validate parts
            if (!OutwardCodePattern.IsMatch(outward) || !InwardCodePattern.IsMatch(inward))
                return string.Empty;

            // Output always has exactly one space, so the Split(' ') calls below always produce
            // two parts.
            return $"{outward} {inward}";
        }

        /// <summary>
        /// Validates if a string is a valid UK postcode.
        /// </summary>
        /// <param name="postcode">The postcode to validate</param>
        /// <returns>True if valid, false otherwise</returns>
        public static bool IsValid(string postcode)
        {
            if (string.IsNullOrWhiteSpace(postcode))
                return false;

            // Validity is defined as Normalize succeeding, so both methods accept exactly the same
            // set of inputs.
            string normalized = Normalize(postcode);
            return !string.IsNullOrEmpty(normalized);
        }

        /// <summary>
        /// Extracts the outward code (first part) from a postcode.
        /// Example: "SW1A 1AA" → "SW1A"
        /// </summary>
        /// <param name="postcode">The postcode</param>
        /// <returns>The outward code or empty string if invalid</returns>
        public static string GetOutwardCode(string postcode)
        {
            string normalized = Normalize(postcode);
            if (string.IsNullOrEmpty(normalized))
                return string.Empty;

            string[] parts = normalized.Split(' ');
            if (parts.Length == 0)
                return string.Empty;

            // For valid input this is the outward code, because Normalize guarantees exactly one
            // space.
            return parts[0];
        }

        /// <summary>
        /// Extracts the inward code (last part) from a postcode.
        /// Example: "SW1A 1AA" → "1AA"
        /// </summary>
        /// <param name="postcode">The postcode</param>
        /// <returns>The inward code or empty string if invalid</returns>
        public static string GetInwardCode(string postcode)
        {
            string normalized = Normalize(postcode);
            if (string.IsNullOrEmpty(normalized))
                return string.Empty;

            string[] parts = normalized.Split(' ');
            if (parts.Length <= 1)
                return string.Empty;

            // For "M1 1AA" this returns "1AA".
            return parts[1];
        }

        /// <summary>
        /// Extracts the area (letters before first number in outward code).
        /// Example: "SW1A 1AA" → "SW", "M1 1AA" → "M"
        /// </summary>
        /// <param name="postcode">The postcode</param>
        /// <returns>The area code or empty string if invalid</returns>
        public static string GetArea(string postcode)
        {
            string outward = GetOutwardCode(postcode);
            if (string.IsNullOrEmpty(outward))
                return string.Empty;

            // Area is the leading letters
            return new string(outward.TakeWhile(char.IsLetter).ToArray());
        }

        /// <summary>
        /// Extracts the district (area letters plus the digits that follow them).
        /// Example: "SW1A 1AA" → "SW1", "SW10 9AA" → "SW10", "M1 1AA" → "M1"
        /// </summary>
        /// <param name="postcode">The postcode</param>
        /// <returns>The district code or empty string if invalid</returns>
        public static string GetDistrict(string postcode)
        {
            string outward = GetOutwardCode(postcode);
            if (string.IsNullOrEmpty(outward))
                return string.Empty;

            // Find first digit
            int firstDigitIndex = outward.IndexOf(outward.First(char.IsDigit));
            // The district is the leading letters plus up to two digits. Any trailing letter is
            // dropped, so "SW1A" gives "SW1".
            if (firstDigitIndex == -1)
                return string.Empty;

            // District includes area + first digit
            string district = new string(outward.Take(firstDigitIndex + 1).ToArray());

            // Add second digit if present (e.g., "SW10")
            if (firstDigitIndex + 1 < outward.Length && char.IsDigit(outward[firstDigitIndex + 1]))
                district += outward[firstDigitIndex + 1];

            return district;
        }

        /// <summary>
        /// Extracts the sector (outward code + first number of inward code).
        /// Example: "SW1A 1AA" → "SW1A 1", "M1 1AA" → "M1 1"
        /// Useful for delivery optimization and regionalization.
        /// </summary>
        /// <param name="postcode">The postcode</param>
        /// <returns>The sector code or empty string if invalid</returns>
        public static string GetSector(string postcode)
        {
            string normalized = Normalize(postcode);
            if (string.IsNullOrEmpty(normalized))
                return string.Empty;

            // Sector = full outward + first character of inward
            string[] parts = normalized.Split(' ');
            if (parts.Length != 2 || string.IsNullOrEmpty(parts[1]))
                return string.Empty;

            // The inward part always begins with a digit. For example, "SW10 9AA" gives "SW10 9".
            return $"{parts[0]} {parts[1][0]}";
        }

        /// <summary>
        /// Compares two postcodes for equality (case-insensitive, space-insensitive).
        /// </summary>
        /// <param name="postcode1">First postcode</param>
        /// <param name="postcode2">Second postcode</param>
        /// <returns>True if equal, false otherwise</returns>
        public static bool AreEqual(string postcode1, string postcode2)
        {
            string normalized1 = Normalize(postcode1);
            string normalized2 = Normalize(postcode2);

            // If either input is invalid the result is false, even when both strings are
            // identical.
            if (string.IsNullOrEmpty(normalized1) || string.IsNullOrEmpty(normalized2))
                return false;

            // Ordinal comparison is enough here because both values are already upper-case with
            // one space.
            return normalized1.Equals(normalized2, StringComparison.Ordinal);
        }
    }
}
