/*
 * Maps mobile country codes to country names and combined country-plus-network codes to operator
 * names, and splits a 4- to 6-digit MCCMNC string into its parts. Both tables are static read-only
 * dictionaries keyed by int, built once when the type is first used. The country table is keyed by
 * the 3-digit MCC. Several MCCs can name the same country, for example 234 and 235 both give
 * "United Kingdom". The operator table is keyed by the integer formed from the MCC digits followed
 * directly by the MNC digits. Lookup validates its input, splits it, then queries each table on
 * its own, so a known country can come back with an unknown network.
 */
using System.Collections.Generic;
using System.Linq;

namespace DataModels.ReferenceData
{
    /// <summary>
    /// Lookup tables for MCC country codes and MNC network operator names.
    /// </summary>
    public static class MobileNetworkCodes
    {
        /// <summary>
        /// Mobile Country Code (MCC) mapping.
        /// </summary>
        public static readonly IReadOnlyDictionary<int, string> MccCountries = new Dictionary<int, string>
        {
            { 202, "Greece" },
            { 204, "Netherlands" },
            { 206, "Belgium" },
            { 208, "France" },
            { 212, "Monaco" },
            { 213, "Andorra" },
            { 214, "Spain" },
            { 216, "Hungary" },
            { 218, "Bosnia and Herzegovina" },
            { 219, "Croatia" },
            { 220, "Serbia" },
            { 221, "Kosovo" },
            { 222, "Italy" },
            { 226, "Romania" },
            { 228, "Switzerland" },
            { 230, "Czechia" },
            { 231, "Slovakia" },
            { 232, "Austria" },
            { 234, "United Kingdom" },
            { 235, "United Kingdom" },
            { 238, "Denmark" },
            { 240, "Sweden" },
            { 242, "Norway" },
            { 244, "Finland" },
            { 246, "Lithuania" },
            { 247, "Latvia" },
            { 248, "Estonia" },
            { 250, "Russia" },
            { 255, "Ukraine" },
            { 257, "Belarus" },
            { 259, "Moldova" },
            { 260, "Poland" },
            { 262, "Germany" },
            { 266, "Gibraltar" },
            { 268, "Portugal" },
            { 270, "Luxembourg" },
            { 272, "Ireland" },
            { 274, "Iceland" },
            { 276, "Albania" },
            { 278, "Malta" },
            { 280, "Cyprus" },
            { 282, "Georgia" },
            { 283, "Armenia" },
            { 284, "Bulgaria" },
            { 286, "Turkey" },
            { 288, "Faroe Islands" },
            { 290, "Greenland" },
            { 292, "San Marino" },
            { 293, "Slovenia" },
            { 294, "North Macedonia" },
            { 295, "Liechtenstein" },
            { 297, "Montenegro" },
            { 302, "Canada" },
            { 308, "Saint Pierre and Miquelon" },
            { 310, "United States" },
            { 311, "United States" },
            { 312, "United States" },
            { 313, "United States" },
            { 314, "United States" },
            { 315, "United States" },
            { 316, "United States" },
            { 330, "Puerto Rico" },
            { 334, "Mexico" },
            { 338, "Jamaica" },
            { 340, "French West Indies" },
            { 342, "Barbados" },
            { 344, "Antigua and Barbuda" },
            { 346, "Cayman Islands" },
            { 348, "British Virgin Islands" },
            { 350, "Bermuda" },
            { 352, "Grenada" },
            { 354, "Montserrat" },
            { 356, "Saint Kitts and Nevis" },
            { 358, "Saint Lucia" },
            { 360, "Saint Vincent and the Grenadines" },
            { 362, "Curaçao" },
            { 363, "Aruba" },
            { 364, "Bahamas" },
            { 365, "Anguilla" },
            { 366, "Dominica" },
            { 368, "Cuba" },
            { 370, "Dominican Republic" },
            { 372, "Haiti" },
            { 374, "Trinidad and Tobago" },
            { 376, "Turks and Caicos Islands" },
            { 400, "Azerbaijan" },
            { 401, "Kazakhstan" },
            { 402, "Bhutan" },
            { 404, "India" },
            { 405, "India" },
            { 410, "Pakistan" },
            { 412, "Afghanistan" },
            { 413, "Sri Lanka" },
            { 414, "Myanmar" },
            { 415, "Lebanon" },
            { 416, "Jordan" },
            { 417, "Syria" },
            { 418, "Iraq" },
            { 419, "Kuwait" },
            { 420, "Saudi Arabia" },
            { 421, "Yemen" },
            { 422, "Oman" },
            { 424, "United Arab Emirates" },
            { 425, "Israel" },
            { 426, "Bahrain" },
            { 427, "Qatar" },
            { 428, "Mongolia" },
            { 429, "Nepal" },
            { 432, "Iran" },
            { 434, "Uzbekistan" },
            { 436, "Tajikistan" },
            { 437, "Kyrgyzstan" },
            { 438, "Turkmenistan" },
            { 440, "Japan" },
            { 441, "Japan" },
            { 450, "South Korea" },
            { 452, "Vietnam" },
            { 454, "Hong Kong" },
            { 455, "Macao" },
            { 456, "Cambodia" },
            { 457, "Laos" },
            { 460, "China" },
            { 461, "China" },
            { 466, "Taiwan" },
            { 467, "North Korea" },
            { 470, "Bangladesh" },
            { 472, "Maldives" },
            { 502, "Malaysia" },
            { 505, "Australia" },
            { 510, "Indonesia" },
            { 514, "Timor-Leste" },
            { 515, "Philippines" },
            { 520, "Thailand" },
            { 525, "Singapore" },
            { 528, "Brunei" },
            { 530, "New Zealand" },
            { 536, "Nauru" },
            { 537, "Papua New Guinea" },
            { 539, "Tonga" },
            { 540, "Solomon Islands" },
            { 541, "Vanuatu" },
            { 542, "Fiji" },
            { 544, "American Samoa" },
            { 545, "Kiribati" },
            { 546, "New Caledonia" },
            { 547, "French Polynesia" },
            { 548, "Cook Islands" },
            { 549, "Samoa" },
            { 550, "Micronesia" },
            { 551, "Marshall Islands" },
            { 552, "Palau" },
            { 553, "Tuvalu" },
            { 555, "Niue" },
            { 602, "Egypt" },
            { 603, "Algeria" },
            { 604, "Morocco" },
            { 605, "Tunisia" },
            { 606, "Libya" },
            { 607, "Gambia" },
            { 608, "Senegal" },
            { 609, "Mauritania" },
            { 610, "Mali" },
            { 611, "Guinea" },
            { 612, "Ivory Coast" },
            { 613, "Burkina Faso" },
            { 614, "Niger" },
            { 615, "Togo" },
            { 616, "Benin" },
            { 617, "Mauritius" },
            { 618, "Liberia" },
            { 619, "Sierra Leone" },
            { 620, "Ghana" },
            { 621, "Nigeria" },
            { 622, "Chad" },
            { 623, "Central African Republic" },
            { 624, "Cameroon" },
            { 625, "Cape Verde" },
            { 626, "São Tomé and Príncipe" },
            { 627, "Equatorial Guinea" },
            { 628, "Gabon" },
            { 629, "Republic of the Congo" },
            { 630, "DR Congo" },
            { 631, "Angola" },
            { 632, "Guinea-Bissau" },
            { 633, "Seychelles" },
            { 634, "Sudan" },
            { 635, "Rwanda" },
            { 636, "Ethiopia" },
            { 637, "Somalia" },
            { 638, "Djibouti" },
            { 639, "Kenya" },
            { 640, "Tanzania" },
            { 641, "Uganda" },
            { 642, "Burundi" },
            { 643, "Mozambique" },
            { 645, "Zambia" },
            { 646, "Madagascar" },
            { 647, "Réunion" },
            { 648, "Zimbabwe" },
            { 649, "Namibia" },
            { 650, "Malawi" },
            { 651, "Lesotho" },
            { 652, "Botswana" },
            { 653, "Eswatini" },
            { 654, "Comoros" },
            { 655, "South Africa" },
            { 657, "Eritrea" },
            { 659, "South Sudan" },
            { 702, "Belize" },
            { 704, "Guatemala" },
            { 706, "El Salvador" },
            { 708, "Honduras" },
            { 710, "Nicaragua" },
            { 712, "Costa Rica" },
            { 714, "Panama" },
            { 716, "Peru" },
            { 722, "Argentina" },
            { 724, "Brazil" },
            { 730, "Chile" },
            { 732, "Colombia" },
            { 734, "Venezuela" },
            { 736, "Bolivia" },
            { 738, "Guyana" },
            { 740, "Ecuador" },
            { 744, "Paraguay" },
            { 746, "Suriname" },
            { 748, "Uruguay" },
            { 750, "Falkland Islands" },
            { 901, "International / Satellite" }
        };

        /// <summary>
        /// Mobile Network Code (MNC) mapping with MCC prefix.
        /// Key format: MCC digits followed by MNC digits (e.g., 20408 = Netherlands KPN)
        /// </summary>
        public static readonly IReadOnlyDictionary<int, string> Operators = new Dictionary<int, string>
        {
            // 234 UK (GB) - ordered by MNC value
            { 23400, "BT (UK)" },
            { 23402, "O2 (UK)" },
            { 23403, "Airtel-Vodafone (Jersey)" },
            { 23407, "Sure (Cable & Wireless)" },
            { 23410, "O2 (UK)" },
            { 23411, "O2 (Tesco Mobile)" },
            { 23415, "Vodafone UK" },
            { 23420, "Three UK" },
            { 23430, "EE (T-Mobile)" },
            { 23431, "EE (T-Mobile)" },
            { 23432, "EE (T-Mobile)" },
            { 23433, "EE (Orange)" },
            { 23434, "EE (Orange)" },
            { 23450, "JT (Jersey)" },
            { 23455, "Sure (Guernsey)" },
            { 23458, "Manx Telecom" },
            { 23476, "BT (UK)" },
            { 23477, "BT (UK)" },

            // 272 IRELAND (IE) - ordered by MNC value
            { 27201, "Vodafone Ireland" },
            { 27202, "Three Ireland" },
            { 27203, "Eir" },
            { 27205, "Three Ireland" },
            { 27211, "Tesco Mobile Ireland" },

            // 206 Belgium - ordered by MNC value
            { 20601, "Proximus" },
            { 20610, "Orange Belgium" },
            { 20620, "Telenet/BASE" },
            { 20628, "BICS" },

            // 204 Netherlands - ordered by MNC value
            { 20404, "Vodafone NL" },
            { 20408, "KPN" },
            { 20416, "Odido (T-Mobile NL)" },

            // 208 France - ordered by MNC value
            { 20801, "Orange France" },
            { 20810, "SFR" },
            { 20815, "Free Mobile" },
            { 20820, "Bouygues Telecom" },

            // 262 Germany - ordered by MNC value
            { 26201, "Deutsche Telekom" },
            { 26202, "Vodafone Germany" },
            { 26203, "O2 Germany (E-Plus)" },
            { 26207, "O2 Germany" },

            // 214 Spain - ordered by MNC value
            { 21401, "Vodafone Spain" },
            { 21403, "Orange Spain" },
            { 21407, "Movistar" },

            // 222 Italy - ordered by MNC value
            { 22201, "TIM" },
            { 22210, "Vodafone Italy" },
            { 22250, "Iliad Italy" },
            { 22288, "WindTre" },

            // 268 Portugal - ordered by MNC value
            { 26801, "Vodafone Portugal" },
            { 26803, "NOS" },
            { 26806, "MEO" },

            // 260 Poland - ordered by MNC value
            { 26001, "Plus" },
            { 26002, "T-Mobile Poland" },
            { 26003, "Orange Poland" },
            { 26006, "Play" },

            // 310 US (sample) - ordered by MNC value
            { 310260, "T-Mobile US" },
            { 310410, "AT&T" },
            { 311480, "Verizon" },

            // 302 Canada (sample) - ordered by MNC value
            { 302220, "Telus" },
            { 302610, "Bell Mobility" },
            { 302720, "Rogers" }
        };

        /// <summary>
        /// Resolves a 4- to 6-digit MCCMNC string to its components.
        /// </summary>
        public static (string Mcc, string Mnc, string Country, string Network) Lookup(string mccMnc)
        {
            // Null or empty input, or any length outside 4 to 6, returns four empty strings rather
            // than null or an exception. An empty Mcc therefore marks rejected input. Input that
            // passes these checks always yields non-empty Mcc and Mnc, even when neither table
            // knows the codes. The length cap also keeps the later int.Parse calls within int
            // range, since six digits is at most 999999.
            if (string.IsNullOrEmpty(mccMnc) || mccMnc.Length < 4 || mccMnc.Length > 6)
                return ("", "", "", "");

            // char.IsAsciiDigit admits only '0' to '9', so other Unicode digits, signs and spaces
            // are rejected here. Without this check, the int.Parse calls below could throw on
            // letters or signs. For example, "234-15" and "2341A" both return four empty strings.
            if (!mccMnc.All(char.IsAsciiDigit))
                return ("", "", "", "");

            // MCC is always 3 digits
            string mcc = mccMnc.Substring(0, 3);
            // The MNC is whatever follows the first three characters, so it has 1 to 3 digits. It
            // is kept as a string so leading zeros survive, for example "23402" gives Mnc "02",
            // which an int would turn into 2.
            string mnc = mccMnc.Substring(3);

            // The country comes from the MCC alone, so it resolves even when the operator is
            // unknown. For example, "23499" gives Country "United Kingdom" but Network "", because
            // 23499 is not an operator key. An MCC with a leading zero, such as "012", parses to
            // 12, which is not in the table, so Country is "".
            string country = MccCountries.GetValueOrDefault(int.Parse(mcc), "");
            // The operator key is the whole string parsed as one number, so the number of MNC
            // digits matters. "310260" parses to 310260 and gives "T-Mobile US", while "31026"
            // parses to 31026, which is not a key, so Network is "". A leading zero inside the MNC
            // is kept by the digits before it: "23400" parses to 23400 and gives "BT (UK)". A
            // 4-digit input such as "2340" parses to 2340, which matches no entry.
            string network = Operators.GetValueOrDefault(int.Parse(mccMnc), "");

            // A worked example: "20408" gives Mcc "204", Mnc "08", Country "Netherlands" and
            // Network "KPN". Unknown codes come back as empty strings rather than null, so callers
            // can use each field directly without null checks.
            return (mcc, mnc, country, network);
        }
    }
}
