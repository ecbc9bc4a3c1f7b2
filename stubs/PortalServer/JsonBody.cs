// Stands in for the portal back end (the product's own server, not in this repository):
// reading the loosely-typed JSON bodies the clients send (camelCase, fields may be left out),
// and the JSON error replies its routes share.
using System.Text.Json;
using System.Text.Json.Nodes;

namespace PortalServer;

public static class JsonBody
{
    public static async Task<JsonObject> Body(HttpContext c)
    {
        if (c.Request.ContentLength == 0 || !(c.Request.ContentType ?? "").Contains("json")) return new JsonObject();
        try
        {
            return await JsonNode.ParseAsync(c.Request.Body) as JsonObject ?? new JsonObject();
        }
        catch (JsonException)
        {
            return new JsonObject();
        }
    }

    public static JsonNode? Field(JsonObject o, string name) =>
        o.FirstOrDefault(p => string.Equals(p.Key, name, StringComparison.OrdinalIgnoreCase)).Value;

    public static bool Has(JsonObject o, string name) => o.Any(p => string.Equals(p.Key, name, StringComparison.OrdinalIgnoreCase));

    public static string? Str(JsonObject o, string name) => Field(o, name) is JsonValue v && v.TryGetValue<string>(out var s) ? s : Field(o, name)?.ToString();

    public static Guid? GuidOf(JsonObject o, string name) => Guid.TryParse(Str(o, name), out var g) ? g : null;

    public static int? IntOf(JsonObject o, string name) => Field(o, name) is JsonValue v && (v.TryGetValue<int>(out var i) || int.TryParse(v.ToString(), out i)) ? i : null;

    public static bool? BoolOf(JsonObject o, string name) => Field(o, name) is JsonValue v && v.TryGetValue<bool>(out var b) ? b : null;

    public static IResult Unauthorized(HttpContext c)
    {
        c.Response.Headers.WWWAuthenticate = "Bearer error=\"invalid_token\"";
        return Results.Json(new { error = "invalid_token", message = "A valid bearer token is required." }, statusCode: 401);
    }

    public static IResult Invalid(string field, string message) =>
        Results.Json(new Dictionary<string, string[]> { [field] = new[] { message } }, statusCode: 400);

    public static IResult NotFound(string message) => Results.Json(new { error = "not_found", message }, statusCode: 404);
}
