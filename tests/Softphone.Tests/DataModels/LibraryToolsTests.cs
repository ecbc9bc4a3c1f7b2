/*
 * Checks the shared helper tools by their expected outputs: phone number formatting, UK postcode
 * parsing, mobile network code lookup, provisioning links, OAuth redirect URIs, network path wire
 * codes and Ethernet pricing matches. Most cases pass literal inputs straight to a static method
 * and compare the result, so the data rows act as the specification of each helper's edge cases.
 * In these rows, null, empty or malformed input gives an empty string, false or null rather than
 * an exception.
 */
using DataModels.ApiModels.SoftPhone;
using DataModels.Enums;
using DataModels.Models;
using DataModels.ReferenceData;
using DataModels.Tools;

namespace Softphone.Tests.DataModels;

/// <summary>
/// In the ToE164 rows, non-digits are dropped. A leading 0 or 00 becomes a country prefix, so
/// 07700… gives +447700… and 00353… gives +353…. Digits that already start with 44 are kept, and
/// anything else gets +44, so 1234 becomes +441234. Input with no digits, empty input and null all
/// give "".
/// </summary>
public class LibraryToolsTests
{
    // NumberTools
    [Theory]
    [InlineData("07700 900123", "+447700900123")]
    [InlineData("(020) 7946-0018", "+442079460018")]
    [InlineData("+44 7700 900123", "+447700900123")]
    [InlineData("00353 87 123 4567", "+353871234567")]
    [InlineData("447700900123", "+447700900123")]
    [InlineData("44123", "+44123")]
    [InlineData("1234", "+441234")]
    [InlineData("abc", "")]
    [InlineData("", "")]
    [InlineData(null, "")]
    public void ToE164(string? input, string expected)
        => Assert.Equal(expected, NumberTools.ToE164(input!));

    /// <summary>
    /// ToInternational gives the same digits without the plus, and its second argument replaces 44
    /// as the code put in place of the leading 0, so 0871234567 with 353 gives 353871234567.
    /// </summary>
    [Fact]
    public void ToInternationalDropsThePlusAndTakesAnotherCountryCode()
        => Assert.Equal(("447700900123", "353871234567"),
            (NumberTools.ToInternational("07700900123"), NumberTools.ToInternational("0871234567", "353")));

    /// <summary>
    /// ToUKNational turns a +44 or 44 prefix back into a leading 0 and drops spaces. It adds the 0
    /// when it is missing, so 7700900123 gives 07700900123, while "+-" has no digits and gives "".
    /// </summary>
    [Theory]
    [InlineData("+44 7700 900123", "07700900123")]
    [InlineData("447700900123", "07700900123")]
    [InlineData("07700 900123", "07700900123")]
    [InlineData("7700900123", "07700900123")]
    [InlineData("+-", "")]
    [InlineData(null, "")]
    public void ToUKNational(string? input, string expected)
        => Assert.Equal(expected, NumberTools.ToUKNational(input!));

    /// <summary>
    /// The expected length depends only on the prefix: 0800, +44 9, 4470 and 3 give 10, while 020,
    /// 077 and an empty prefix give 11. The +44 9 and 4470 rows show that international forms are
    /// accepted as prefixes too.
    /// </summary>
    [Theory]
    [InlineData("0800", 10)]
    [InlineData("+44 9", 10)]
    [InlineData("4470", 10)]
    [InlineData("3", 10)]
    [InlineData("020", 11)]
    [InlineData("077", 11)]
    [InlineData("", 11)]
    public void GetUKNumberLength(string prefix, int expected)
        => Assert.Equal(expected, NumberTools.GetUKNumberLength(prefix));

    // PostcodeTools
    [Theory]
    [InlineData("sw1a1aa", "SW1A 1AA")]
    [InlineData("  m1   1aa ", "M1 1AA")]
    [InlineData("SW1A 1A", "")]     // too short an inward part
    [InlineData("1W1A 1AA", "")]    // outward must start with a letter
    [InlineData("SW1AB 1AA", "")]   // too long
    [InlineData("   ", "")]
    public void PostcodeNormalize(string input, string expected)
    {
        // Normalize upper-cases, trims, collapses inner spaces and puts one space before the last
        // three characters, so "  m1   1aa " gives "M1 1AA". A short inward part, an outward part
        // starting with a digit or one that is too long gives "".
        Assert.Equal(expected, PostcodeTools.Normalize(input));
        // IsValid must agree with Normalize: it is true exactly when normalising gives a non-empty
        // result.
        Assert.Equal(expected != "", PostcodeTools.IsValid(input));
    }

    /// <summary>
    /// The inward code is the last three characters, so SW109AA splits as SW10 and 9AA. The area is
    /// the outward code's leading letters, the district is the whole outward code and the sector
    /// adds the inward code's first digit. Text that is not a postcode gives "" for every part.
    /// </summary>
    [Theory]
    [InlineData("sw1a 1aa", "SW1A", "1AA", "SW", "SW1", "SW1A 1")]
    [InlineData("SW109AA", "SW10", "9AA", "SW", "SW10", "SW10 9")]
    [InlineData("M1 1AA", "M1", "1AA", "M", "M1", "M1 1")]
    [InlineData("nonsense", "", "", "", "", "")]
    public void PostcodeParts(string postcode, string outward, string inward, string area, string district, string sector)
    {
        Assert.Equal(outward, PostcodeTools.GetOutwardCode(postcode));
        Assert.Equal(inward, PostcodeTools.GetInwardCode(postcode));
        Assert.Equal(area, PostcodeTools.GetArea(postcode));
        Assert.Equal(district, PostcodeTools.GetDistrict(postcode));
        Assert.Equal(sector, PostcodeTools.GetSector(postcode));
    }

    /// <summary>
    /// Postcodes compare by their normalised form, so spacing and case do not matter, and two
    /// identical invalid strings are still not equal.
    /// </summary>
    [Theory]
    [InlineData("sw1a1aa", "SW1A 1AA", true)]
    [InlineData("SW1A 1AA", "SW1A 2AA", false)]
    [InlineData("bad", "bad", false)]
    public void PostcodesAreEqual(string a, string b, bool expected)
        => Assert.Equal(expected, PostcodeTools.AreEqual(a, b));

    // MobileNetworkCodes
    [Theory]
    [InlineData("23415", "234", "15", "United Kingdom", "Vodafone UK")]
    [InlineData("23402", "234", "02", "United Kingdom", "O2 (UK)")]
    [InlineData("310260", "310", "260", "United States", "T-Mobile US")]
    [InlineData("234015", "234", "015", "United Kingdom", "")] // other MNC length, other key
    [InlineData("99901", "999", "01", "", "")]
    public void Lookup(string code, string mcc, string mnc, string country, string network)
        => Assert.Equal((mcc, mnc, country, network), MobileNetworkCodes.Lookup(code));

    /// <summary>
    /// In the Lookup rows above, the first three digits are the MCC and the rest the MNC. The MNC
    /// is looked up as written, so 234015 finds the country but no network, although 23415 names
    /// one. An unknown MCC such as 999 leaves country and network empty. Here, codes of 3 or 7
    /// characters, codes with a letter or full-width digits, empty and null all give four empty
    /// strings.
    /// </summary>
    [Theory]
    [InlineData("234")]
    [InlineData("2341500")]
    [InlineData("234a5")]
    [InlineData("２３４１５")] // non-ASCII digits
    [InlineData("")]
    [InlineData(null)]
    public void LookupRejectsMalformedCodes(string? code)
        => Assert.Equal(("", "", "", ""), MobileNetworkCodes.Lookup(code!));

    // BeaconProvisioningUri
    [Fact]
    public void CreatedLinksParseBackToTheirEscapedToken()
    {
        // The token holds a space, a slash and a plus, so these round trips show that Create and
        // CreateHttps escape it and that parsing unescapes it back to the same string.
        const string raw = "a b/c+d";
        Assert.True(BeaconProvisioningUri.TryParseDeepLink(BeaconProvisioningUri.Create(raw), out string fromDeep));
        Assert.Equal(raw, fromDeep);
        // The base URL's trailing slash is not doubled: provision/sip/ follows it directly.
        string https = BeaconProvisioningUri.CreateHttps("https://portal.example/", raw);
        Assert.StartsWith("https://portal.example/provision/sip/", https);
        Assert.True(BeaconProvisioningUri.TryExtractToken(https, out string fromHttps));
        Assert.Equal(raw, fromHttps);
    }

    [Theory]
    [InlineData("beacon://provision/tok123", "tok123")]
    [InlineData("BEACON://Provision?x=1&token=tok123", "tok123")]
    [InlineData("https://portal.example/join?token=tok123", "tok123")]
    [InlineData("  tok123  ", "tok123")] // plain text is taken whole as the token
    public void TryExtractToken(string input, string expected)
    {
        Assert.True(BeaconProvisioningUri.TryExtractToken(input, out string token));
        Assert.Equal(expected, token);
    }

    /// <summary>
    /// On every failure the out token is null, not empty. A beacon link to another host, an empty
    /// token value, a space inside the link, an https link with no token and blank text all fail.
    /// </summary>
    [Theory]
    [InlineData("beacon://elsewhere?token=tok123")] // wrong host is not handed back as a raw token
    [InlineData("beacon://provision?token=")]
    [InlineData("beacon:// provision")]
    [InlineData("https://portal.example/")]
    [InlineData(" ")]
    public void MalformedLinksGiveNoToken(string input)
    {
        Assert.False(BeaconProvisioningUri.TryExtractToken(input, out string token));
        Assert.Null(token);
    }

    /// <summary>
    /// An https link counts when it has a token query or a provisioning path, so provisioning/x
    /// passes and other does not. Plain text counts when it looks like a token: abc12345 passes,
    /// but the shorter abc and text with spaces do not.
    /// </summary>
    [Theory]
    [InlineData("beacon://provision?token=x", true)]
    [InlineData("https://portal.example/a?token=x", true)]
    [InlineData("https://portal.example/provisioning/x", true)]
    [InlineData("https://portal.example/other", false)]
    [InlineData("abc12345", true)]
    [InlineData("abc", false)]
    [InlineData("not a token", false)]
    public void LooksLikeProvisioningLink(string input, bool expected)
        => Assert.Equal(expected, BeaconProvisioningUri.LooksLikeProvisioningLink(input));

    // BeaconDesktopOAuth
    [Fact]
    public void RedirectUrisListTheSchemeThenOneLoopbackPerPort()
    {
        Assert.Equal(
            ["beacon://oauth/callback", "http://127.0.0.1:51847/callback", "http://127.0.0.1:51848/callback",
             "http://127.0.0.1:51849/callback", "http://127.0.0.1:51850/callback"],
            BeaconDesktopOAuth.AllRedirectUris());
        Assert.Equal(new[] { "beacon://oauth/logout" }, BeaconDesktopOAuth.AllPostLogoutRedirectUris());
    }

    // SupervisorNetworkPath wire codes
    [Theory]
    [InlineData(SupervisorNetworkPath.Ethernet, "ethernet")]
    [InlineData(SupervisorNetworkPath.WiFi, "wifi")]
    [InlineData(SupervisorNetworkPath.LteA, "lte-a")]
    [InlineData(SupervisorNetworkPath.LteB, "lte-b")]
    public void WireCodeRoundTrips(SupervisorNetworkPath path, string wire)
    {
        // ToWireString and TryFromWireString are exact inverses for the four declared paths.
        Assert.Equal(wire, path.ToWireString());
        Assert.True(SupervisorNetworkPathExtensions.TryFromWireString(wire, out var back));
        Assert.Equal(path, back);
    }

    /// <summary>
    /// Parsing is exact and case-sensitive with no trimming, so LTE-A and " wifi" fail, and a
    /// failed parse still sets the out value to Ethernet.
    /// </summary>
    [Theory]
    [InlineData("unknown")]
    [InlineData("LTE-A")]
    [InlineData(" wifi")]
    [InlineData(null)]
    public void RejectedCodesFailAndLeaveEthernet(string? wire)
    {
        Assert.False(SupervisorNetworkPathExtensions.TryFromWireString(wire, out var path));
        Assert.Equal(SupervisorNetworkPath.Ethernet, path);
    }

    [Fact]
    public void UnknownAndUndeclaredValuesWriteUnknown()
    {
        // Unknown and any undeclared number such as 99 both write "unknown", and the rows above
        // show that this word does not parse back.
        Assert.Equal("unknown", SupervisorNetworkPath.Unknown.ToWireString());
        Assert.Equal("unknown", ((SupervisorNetworkPath)99).ToWireString());
    }

    // EthernetPricingMatch
    private static EthernetPricingMatch Match(string[] types, string[] bearers, params int[] terms)
        => new() { CircuitTypes = [.. types], Bearers = [.. bearers], TermMonths = [.. terms] };

    /// <summary>
    /// A SKU is ETHERNET_ followed by a circuit type and a bearer. The prefix must be upper case
    /// while type and bearer ignore case, and an extra fourth part fails. Each part must also be in
    /// the match's lists, so EPL and 1G fail against DIA/P2P and 10G.
    /// </summary>
    [Theory]
    [InlineData("ETHERNET_DIA_10G", true)]
    [InlineData("ETHERNET_p2p_10g", true)]   // type and bearer ignore case
    [InlineData("ethernet_DIA_10G", false)]  // the prefix does not
    [InlineData("ETHERNET_DIA_10G_X", false)]
    [InlineData("ETHERNET_EPL_10G", false)]
    [InlineData("ETHERNET_DIA_1G", false)]
    [InlineData("", false)]
    public void MatchesSku(string sku, bool expected)
        => Assert.Equal(expected, Match(["DIA", "P2P"], ["10G"], 12).MatchesSku(sku));

    [Fact]
    public void LegacyMatchAcceptsItsOwnSkuAndANullTermAsNoMinimum()
    {
        // FromLegacy turns one stored SKU and term into a match: the SKU matches itself, and a
        // null term accepts a null query but not 36.
        var legacy = EthernetPricingMatch.FromLegacy("ETHERNET_DIA_1G", null);
        Assert.True(legacy.MatchesSku("ETHERNET_DIA_1G"));
        Assert.True(legacy.MatchesTerm(null));
        Assert.False(legacy.MatchesTerm(36));
        // A legacy SKU that does not start with ETHERNET_ gives a match that rejects even that
        // same SKU.
        Assert.False(EthernetPricingMatch.FromLegacy("BROADBAND_X", 12).MatchesSku("BROADBAND_X"));
    }

    [Fact]
    public void OverlapsAreTheProductOfEachDimensionsCommonValues()
    {
        // Types overlap in DIA, compared regardless of case, and P2P; bearers only in 1G; terms in
        // 12 and 36. That gives 2 × 1 × 2 = 4 triples.
        var a = Match(["DIA", "P2P", "EPL"], ["1G", "10G"], 0, 12, 36);
        var b = Match(["dia", "P2P"], ["1G"], 12, 36, 60);
        var overlaps = EthernetPricingMatch.GetOverlappingPermutations(a, b);
        Assert.Equal(4, overlaps.Count);
        Assert.Contains(("DIA", "1G", 36), overlaps);
        // With no bearer in common the product is empty, whatever the other dimensions share.
        Assert.Empty(EthernetPricingMatch.GetOverlappingPermutations(a, Match(["DIA"], ["100M"], 12)));
    }

    [Fact]
    public void StoredJsonRoundTripsAndBadJsonReadsAsNull()
    {
        string json = EthernetPricingMatch.Serialize(Match(["DIA"], ["1G"], 0, 36));
        // Property names are stored camel-cased.
        Assert.Contains("\"circuitTypes\"", json);
        var back = EthernetPricingMatch.Deserialize(json)!;
        Assert.Equal(["DIA"], back.CircuitTypes);
        Assert.Equal([0, 36], back.TermMonths);
        // Deserialize returns null instead of throwing for malformed JSON, the JSON literal null
        // and blank text.
        Assert.Null(EthernetPricingMatch.Deserialize("{not json"));
        Assert.Null(EthernetPricingMatch.Deserialize("null"));
        Assert.Null(EthernetPricingMatch.Deserialize(" "));
    }

    [Fact]
    public void DisplayTextSortsTermsAndNamesKnownCodes()
    {
        var m = Match(["dia", "epl"], ["1G", "10G"], 0, 36, 12, 24);
        // Terms are sorted before display. 0 shows as No minimum, and 12 and 36 as whole years,
        // while 24, also a whole number of years, shows as 24 months.
        Assert.Equal("No minimum, 1 Year, 24 months, 3 Years", m.GetTermsDisplay());
        // Circuit types keep their given order; dia is shown upper case as a known code, while epl
        // is left as typed.
        Assert.Equal("DIA, epl", m.GetCircuitTypesDisplay());
        Assert.Equal("1G, 10G", m.GetBearersDisplay());
    }
}
