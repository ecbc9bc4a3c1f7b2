using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace DataModels.Models
{
    /// <summary>
    /// Structured matching criteria for Ethernet pricing lookups.
    /// </summary>
    public class EthernetPricingMatch
    {
        /// <summary>
        /// Circuit types: "DIA", "P2P", etc.
        /// </summary>
        public List<string> CircuitTypes { get; set; } = new();

        /// <summary>
        /// Bearer types, taken from the last part of the SKU.
        /// </summary>
        public List<string> Bearers { get; set; } = new();

        /// <summary>
        /// Contract term in months. Use 0 for "no minimum".
        /// Common values: 0, 12, 36, 60
        /// </summary>
        public List<int> TermMonths { get; set; } = new();

        /// <summary>
        /// camelCase naming means the stored JSON uses "circuitTypes", "bearers" and "termMonths".
        /// Changing this policy would stop existing rows from reading back.
        /// </summary>
        private static readonly JsonSerializerOptions _jsonOptions = new()
        {
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase
        };

        /// <summary>
        /// Serializes a match to JSON for database storage.
        /// </summary>
        public static string Serialize(EthernetPricingMatch match)
        {
            return JsonSerializer.Serialize(match, _jsonOptions);
        }

        /// <summary>
        /// Deserializes from JSON stored in database.
        /// </summary>
        public static EthernetPricingMatch? Deserialize(string? json)
        {
            // Null, empty and whitespace JSON all mean "no criteria" and return null.
            if (string.IsNullOrWhiteSpace(json))
                return null;

            try
            {
                // The JSON literal "null" also gives a null result here.
                return JsonSerializer.Deserialize<EthernetPricingMatch>(json, _jsonOptions);
            }
            catch (JsonException)
            {
                // Malformed JSON gives null instead of an exception, so callers cannot tell it
                // apart from an empty column.
                return null;
            }
        }

        /// <summary>
        /// Checks if a SKU matches this criteria.
        /// </summary>
        public bool MatchesSku(string sku)
        {
            // The prefix check is case-sensitive, unlike the type and bearer comparison below.
            if (string.IsNullOrEmpty(sku) || !sku.StartsWith("ETHERNET_"))
                return false;

            // Parse SKU: ETHERNET_{TYPE}_{BEARER}
            string[] skuParts = sku.Split('_');
            // Exactly three parts are required. A type or bearer containing "_" therefore never
            // matches, for example "ETHERNET_DIA_10G_X".
            if (skuParts.Length != 3)
                return false;

            string skuType = skuParts[1];
            string skuBearer = skuParts[2];

            // Both lists must contain the SKU's value. If either list is empty, nothing matches.
            return CircuitTypes.Contains(skuType, StringComparer.OrdinalIgnoreCase) &&
                   Bearers.Contains(skuBearer, StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Checks if a term matches this criteria.
        /// </summary>
        public bool MatchesTerm(int? termMonths)
        {
            // A null term is treated the same as 0, which means "no minimum".
            return TermMonths.Contains(termMonths ?? 0);
        }

        /// <summary>
        /// Generates all overlapping permutations (circuit types × bearers × terms).
        /// </summary>
        public static List<(string CircuitType, string Bearer, int TermMonths)> GetOverlappingPermutations(
            EthernetPricingMatch a,
            EthernetPricingMatch b)
        {
            var results = new List<(string, string, int)>();

            // Find overlaps in each dimension
            var circuitOverlaps = a.CircuitTypes.Intersect(b.CircuitTypes, StringComparer.OrdinalIgnoreCase);
            var bearerOverlaps = a.Bearers.Intersect(b.Bearers, StringComparer.OrdinalIgnoreCase);
            // Intersect removes duplicates, so each combination appears only once. For example,
            // two circuit types, one bearer and two terms in common give four tuples.
            var termOverlaps = a.TermMonths.Intersect(b.TermMonths);

            // Generate product
            foreach (var ct in circuitOverlaps)
                foreach (var br in bearerOverlaps)
                    foreach (var term in termOverlaps)
                        results.Add((ct, br, term));

            return results;
        }

        /// <summary>
        /// Creates a match from legacy format (without JSON).
        /// </summary>
        public static EthernetPricingMatch FromLegacy(string? sku, int? minimumTermMonths)
        {
            var match = new EthernetPricingMatch();

            // Extract circuit type and bearer from SKU
            if (!string.IsNullOrEmpty(sku) && sku.StartsWith("ETHERNET_"))
            {
                var parts = sku.Split('_');
                if (parts.Length == 3)
                {
                    // The parsing follows MatchesSku, so the result matches its own source SKU. A
                    // SKU in a different form gives empty lists, and the match then never
                    // succeeds.
                    match.CircuitTypes.Add(parts[1]);
                    match.Bearers.Add(parts[2]);
                }
            }

            // A null minimum term is stored as 0, matching how MatchesTerm treats null.
            match.TermMonths.Add(minimumTermMonths ?? 0);

            return match;
        }

        /// <summary>
        /// Gets display name for minimum term.
        /// </summary>
        public static string FormatTerm(int termMonths)
        {
            return termMonths switch
            {
                0 => "No minimum",
                12 => "1 Year",
                36 => "3 Years",
                60 => "5 Years",
                _ => $"{termMonths} months"
            };
        }

        /// <summary>
        /// Gets display name for circuit type code.
        /// </summary>
        public static string FormatCircuitType(string code)
        {
            // The known codes come back upper-cased. Any other code is returned exactly as given.
            return code.ToUpperInvariant() switch
            {
                "DIA" => "DIA",
                "P2P" => "P2P",
                _ => code
            };
        }

        /// <summary>
        /// Gets display summary of circuit types.
        /// </summary>
        public string GetCircuitTypesDisplay()
        {
            return string.Join(", ", CircuitTypes.Select(FormatCircuitType));
        }

        /// <summary>
        /// Gets display summary of bearers.
        /// </summary>
        public string GetBearersDisplay()
        {
            return string.Join(", ", Bearers);
        }

        /// <summary>
        /// Gets display summary of terms.
        /// </summary>
        public string GetTermsDisplay()
        {
            // Terms are sorted before display, so "0, 36, 12" is shown as "No minimum, 1 Year, 3
            // Years".
            return string.Join(", ", TermMonths.OrderBy(t => t).Select(FormatTerm));
        }
    }
}
