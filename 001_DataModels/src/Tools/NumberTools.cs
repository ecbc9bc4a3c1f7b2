using System.Linq;

namespace DataModels.Tools
{
    /// <summary>
    /// Tools for handling phone numbers
    /// </summary>
    public static class NumberTools
    {
        /// <summary>
        /// Converts UK phone number to E.164 format (with + prefix)
        /// </summary>
        /// <param name="number">Original phone number (any format)</param>
        /// <param name="defaultCountryCode">Default country code if not international</param>
        /// <returns>Number in E.164 format with + prefix, or empty string if invalid</returns>
        public static string ToE164(string number, string defaultCountryCode = "44")
        {
            // Null and empty input both give an empty string, so callers can test the result with
            // one check.
            if (string.IsNullOrEmpty(number))
                return string.Empty;

            // Already has + prefix (international format)
            if (number.StartsWith("+"))
                return "+" + new string(number.Where(char.IsDigit).ToArray());

            // Strip all non-digits
            string digitsOnly = new string(number.Where(char.IsDigit).ToArray());

            // Input with no digits at all, such as "abc", ends here rather than becoming a lone
            // "+44".
            if (string.IsNullOrEmpty(digitsOnly))
                return string.Empty;

            // International dialling prefix 00 - replace with +
            if (digitsOnly.StartsWith("00"))
                return "+" + digitsOnly.Substring(2);

            // UK number starting with 0 - convert to +44
            if (digitsOnly.StartsWith("0"))
                return "+" + defaultCountryCode + digitsOnly.Substring(1);

            // Already has full international code (10+ digits starting with non-zero)
            if (digitsOnly.Length >= 10)
                return "+" + digitsOnly;

            // Has country code without +
            if (digitsOnly.StartsWith(defaultCountryCode))
                return "+" + digitsOnly;

            // Unknown format - best guess
            return "+" + defaultCountryCode + digitsOnly;
        }

        /// <summary>
        /// Converts UK phone number to international format without + prefix
        /// For use in URIs where + would cause issues (SIP URIs, TEL URIs)
        /// </summary>
        /// <param name="number">Original phone number (any format)</param>
        /// <param name="defaultCountryCode">Default country code if not international</param>
        /// <returns>Number with country code, no + prefix</returns>
        public static string ToInternational(string number, string defaultCountryCode = "44")
        {
            // Any empty result from ToE164 stays empty here, because trimming has nothing to
            // remove.
            string e164 = ToE164(number, defaultCountryCode);
            return e164.TrimStart('+');
        }

        /// <summary>
        /// Converts a UK telephone number to national format with leading zero.
        /// </summary>
        /// <param name="number">Number in various UK formats</param>
        /// <returns>UK national format string (empty if input is null/empty)</returns>
        public static string ToUKNational(string number)
        {
            // The empty checks mirror ToE164, so both conversions give an empty string for the
            // same unusable input.
            if (string.IsNullOrEmpty(number))
                return string.Empty;

            // Strip non-digits
            string digits = new string(number.Where(char.IsDigit).ToArray());

            // The "44" test runs before the leading-zero test. For example, "+44 7700 900123"
            // becomes "07700900123".
            if (string.IsNullOrEmpty(digits))
                return string.Empty;

            // Already in 44 format
            if (digits.StartsWith("44"))
                return "0" + digits.Substring(2);

            // Already has leading zero
            if (digits.StartsWith("0"))
                return digits;

            // Add leading zero
            return "0" + digits;
        }

        /// <summary>
        /// Determines UK number length from its prefix.
        /// </summary>
        /// <param name="prefix">Phone number prefix in various formats</param>
        /// <returns>10 for the listed short-number prefixes, otherwise 11</returns>
        public static int GetUKNumberLength(string prefix)
        {
            // With no prefix to inspect, the longer geographic length is assumed.
            if (string.IsNullOrEmpty(prefix))
                return 11; // Default

            // Convert to UK national format first
            string digits = new string(prefix.Where(char.IsDigit).ToArray());
            // The prefix is brought to 0-led national form first, so "44", "+44" and "0" spellings
            // of the same prefix give the same length.
            if (digits.StartsWith("44"))
                digits = "0" + digits.Substring(2);
            else if (!digits.StartsWith("0"))
                digits = "0" + digits;

            // Prefixes treated as 10-digit numbers
            if (digits.StartsWith("03") || digits.StartsWith("055") || digits.StartsWith("056") ||
                digits.StartsWith("070") || digits.StartsWith("076") || digits.StartsWith("08") ||
                digits.StartsWith("09"))
            {
                // "08" and "09" cover every prefix beginning with them. For example, "0800" and
                // "+44 9" both give 10.
                return 10;
            }

            return 11; // Geographic
        }

        /// <summary>
        /// Parses a phone number as a number (0 if it is not purely numeric)
        /// </summary>
        [Obsolete("Use ToInternational() or ToE164() instead for proper number handling")]
        public static long NormaliseNumber(string input)
        {
            // The parse result is ignored. Input with spaces, a "+" or a value that is too large
            // all give 0.
            long.TryParse(input, out long number);
            return number;
        }
    }
}
