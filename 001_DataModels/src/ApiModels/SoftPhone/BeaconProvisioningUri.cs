/*
 * Builds and parses provisioning links that carry a token, either as a custom-scheme deep link
 * with a token query parameter or as an HTTPS path ending in the escaped token. Create and
 * CreateHttps produce the two forms. TryExtractToken routes input by its shape to deep-link
 * parsing or HTTP parsing, or treats it as a bare token, and LooksLikeProvisioningLink applies
 * looser checks to the same three shapes. Both parsers read the token from the query first and
 * fall back to the last path segment, unescaping either one.
 */
#nullable disable

using System.Diagnostics.CodeAnalysis;

namespace DataModels.ApiModels.SoftPhone;

public static class BeaconProvisioningUri
{
    public const string Scheme = "beacon";
    public const string ProvisionHost = "provision";
    public const string DeepLinkPrefix = $"{Scheme}://{ProvisionHost}";

    public const string HttpsPath = "/provision/sip";

    private const string TokenParameter = "token";

    public static string Create(string token)
        => $"{DeepLinkPrefix}?{TokenParameter}={Uri.EscapeDataString(token)}";

    public static string CreateHttps(string baseUrl, string token)
        => baseUrl.TrimEnd('/') + HttpsPath + "/" + Uri.EscapeDataString(token);

    /// <summary>
    /// Matches any beacon: prefix case-insensitively whatever the host, so TryExtractToken sends
    /// such input to TryParseDeepLink, which then rejects a wrong host.
    /// </summary>
    public static bool IsBeaconUri(string value)
        => !string.IsNullOrWhiteSpace(value)
            && value.Trim().StartsWith($"{Scheme}:", StringComparison.OrdinalIgnoreCase);

    public static bool TryParseDeepLink(string value, [NotNullWhen(true)] out string token)
    {
        token = null;

        if (string.IsNullOrWhiteSpace(value))
            return false;

        if (!Uri.TryCreate(value.Trim(), UriKind.Absolute, out var uri))
            return false;

        if (!uri.Scheme.Equals(Scheme, StringComparison.OrdinalIgnoreCase))
            return false;
        if (!uri.Host.Equals(ProvisionHost, StringComparison.OrdinalIgnoreCase))
            return false;

        token = GetQueryValue(uri, TokenParameter) ?? GetLastPathSegment(uri);

        return token != null;
    }

    public static bool TryExtractToken(string value, [NotNullWhen(true)] out string token)
    {
        token = null;

        if (string.IsNullOrWhiteSpace(value))
            return false;

        var text = value.Trim();

        if (IsBeaconUri(text))
            return TryParseDeepLink(text, out token);

        if (IsHttpUrl(text))
        {
            if (!Uri.TryCreate(text, UriKind.Absolute, out var uri))
                return false;

            token = GetQueryValue(uri, TokenParameter) ?? GetLastPathSegment(uri);
            return token != null;
        }

        // Input that is neither a beacon: link nor an http(s) URL is taken whole as the token,
        // trimmed, with no further check.
        token = text;
        return true;
    }

    public static bool LooksLikeProvisioningLink(string value)
    {
        if (string.IsNullOrWhiteSpace(value))
            return false;

        var text = value.Trim();

        if (text.StartsWith(DeepLinkPrefix, StringComparison.OrdinalIgnoreCase))
            return true;

        if (IsHttpUrl(text))
        {
            if (!Uri.TryCreate(text, UriKind.Absolute, out var uri))
                return false;

            if (!string.IsNullOrWhiteSpace(GetQueryValue(uri, TokenParameter)))
                return true;

            if (uri.AbsolutePath.Contains("/provision/", StringComparison.OrdinalIgnoreCase))
                return true;
            if (uri.AbsolutePath.Contains("/provisioning/", StringComparison.OrdinalIgnoreCase))
                return true;

            return false;
        }

        // A bare token passes only if it has no colon or space and is 8 to 256 characters long.
        if (!text.Contains(':') && !text.Contains(' '))
        {
            var len = text.Length;
            return len >= 8 && len <= 256;
        }

        return false;
    }

    private static bool IsHttpUrl(string text)
        => text.StartsWith("http://", StringComparison.OrdinalIgnoreCase)
            || text.StartsWith("https://", StringComparison.OrdinalIgnoreCase);

    private static string GetQueryValue(Uri uri, string key)
    {
        var query = uri.Query;
        if (string.IsNullOrEmpty(query))
            return null;

        var trimmed = query.TrimStart('?');
        var pairs = trimmed.Split('&', StringSplitOptions.RemoveEmptyEntries);

        foreach (var pair in pairs)
        {
            var eq = pair.IndexOf('=');
            // Skips pairs with no '=' or an empty key; a matching key with a blank value returns
            // null at once instead of searching later pairs, so callers fall back to the path.
            if (eq <= 0)
                continue;

            var pairKey = pair[..eq];
            if (!pairKey.Equals(key, StringComparison.OrdinalIgnoreCase))
                continue;

            var rawValue = pair[(eq + 1)..];
            if (string.IsNullOrWhiteSpace(rawValue))
                return null;

            return Uri.UnescapeDataString(rawValue);
        }

        return null;
    }

    private static string GetLastPathSegment(Uri uri)
    {
        var segments = uri.AbsolutePath.Split('/', StringSplitOptions.RemoveEmptyEntries);

        if (segments.Length == 0)
            return null;

        var raw = segments[^1];
        var decoded = Uri.UnescapeDataString(raw);

        return string.IsNullOrWhiteSpace(decoded) ? null : decoded;
    }
}
