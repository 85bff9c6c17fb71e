// Stands in for the product's web services: builds the server, holds its shared helpers and maps every route module.
// New services (e.g. geocoding or the licence server) add a module class with a Map method and one line in Create.
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

namespace EltadorWebServices;

public static class StandInServer
{
    public const string UrlsVariable = "ELTADOR_STANDIN_URLS";
    public const string DefaultUrls = "http://127.0.0.1:5080";

    /// <summary>
    /// Builds the server on the address from --urls, ELTADOR_STANDIN_URLS or the default (port 0 picks a free one).
    /// </summary>
    public static WebApplication Create(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        if (string.IsNullOrEmpty(builder.Configuration["urls"]))
        {
            builder.WebHost.UseUrls(Environment.GetEnvironmentVariable(UrlsVariable) ?? DefaultUrls);
        }

        var app = builder.Build();
        var store = new StandInStore();
        AccountRoutes.Map(app, store);
        BlobRoutes.Map(app, store);
        AssetRoutes.Map(app, store);
        LegacyAssetRoutes.Map(app, store);
        MaterialRoutes.Map(app, store);
        LocalizationRoutes.Map(app, store);
        SiteContextRoutes.Map(app, store);
        BimTrackRoutes.Map(app, store);
        LicenseRoutes.Map(app, store);
        UploadRoutes.Map(app, store);
        FeedbackRoutes.Map(app, store);
        return app;
    }

    /// <summary>
    /// Types a handler that takes only the HttpContext as a Delegate, so Map* does not take it for a RequestDelegate and
    /// drop the result it returns.
    /// </summary>
    public static Delegate Handler(Func<HttpContext, Task<IResult>> handler) => handler;

    public static IResult Json(JsonNode node) => Results.Content(node?.ToJsonString() ?? "null", "application/json");

    public static async Task<JsonNode> ReadJsonAsync(HttpRequest request)
    {
        using var reader = new StreamReader(request.Body);
        var text = await reader.ReadToEndAsync();
        return string.IsNullOrWhiteSpace(text) ? null : JsonNode.Parse(text);
    }

    /// <summary>
    /// The absolute address under which the blob with this key is downloaded and uploaded.
    /// </summary>
    public static string BlobUrl(HttpContext context, string key) => $"{context.Request.Scheme}://{context.Request.Host}/blobs/{key}";

    /// <summary>
    /// True when the request carries a bearer token this server issued.
    /// </summary>
    public static bool IsAuthorized(HttpContext context, StandInStore store)
    {
        var header = context.Request.Headers.Authorization.ToString();
        return header.StartsWith("Bearer ", StringComparison.Ordinal) && store.Tokens.ContainsKey(header["Bearer ".Length..]);
    }

    /// <summary>
    /// Text of a value; for a localized object {"en-US": "..."} the given language, else en-US, else any.
    /// </summary>
    public static string Text(JsonNode node, string language = null)
    {
        if (node is JsonObject localized)
        {
            var match = localized.FirstOrDefault(p => string.Equals(p.Key, language, StringComparison.OrdinalIgnoreCase)).Value
                        ?? localized.FirstOrDefault(p => string.Equals(p.Key, "en-US", StringComparison.OrdinalIgnoreCase)).Value
                        ?? localized.FirstOrDefault().Value;
            return match?.ToString();
        }

        return node?.ToString();
    }

    public static Guid ToGuid(JsonNode node) => Guid.TryParse(node?.ToString(), out var guid) ? guid : Guid.Empty;
}
