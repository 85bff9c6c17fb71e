// Stands in for the product's asset service (v1): categories, tags, content providers, access groups, icons and asset
// metadata are stored collections (see RecordRoutes); assets also have
//   GET  v1/assets/{guid}/upload        upload addresses for render data, thumbnail and outline (token needed)
//   POST v1/assets/query                one page of the filtered assets plus hits per tag, and per category among the
//                                       assets the other filters leave (so every category on offer can be chosen; the
//                                       chosen one always, with 0 when nothing matches)
//   v1/assets/render-data/...           the render data addresses, read like a collection
//   GET  v1/icons/{guid}/upload         the icon's upload address (token needed)
//   GET  v1/access-codes/state?accessCode=   whether an access group holds the code
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using static EltadorWebServices.StandInServer;

namespace EltadorWebServices;

public static class AssetRoutes
{
    public static void Map(WebApplication app, StandInStore store)
    {
        RecordRoutes.MapCrud(app, "v1/categories", store, "categories");
        RecordRoutes.MapCrud(app, "v1/tags", store, "tags");
        RecordRoutes.MapCrud(app, "v1/content-providers", store, "content-providers");
        RecordRoutes.MapCrud(app, "v1/access-groups", store, "access-groups");
        RecordRoutes.MapCrud(app, "v1/icons", store, "icons", (icon, context) =>
        {
            var key = $"icons/{icon["Guid"]}";
            icon["IconUrl"] = store.Blobs.ContainsKey(key) ? BlobUrl(context, key) : null;
            return icon;
        });

        var assets = store.Collection("assets");
        // Every write makes a new revision.
        assets.OnWrite = (asset, _) => asset["Revision"] = (asset["Revision"]?.GetValue<int>() ?? 0) + 1;
        RecordRoutes.MapCrud(app, "v1/assets", store, "assets", AssetView);
        RecordRoutes.MapRead(app, "v1/assets/render-data", assets.All, (asset, context) => new JsonObject
        {
            ["Guid"] = asset["Guid"]?.DeepClone(),
            ["Revision"] = asset["Revision"]?.DeepClone(),
            ["RenderDataUrl"] = BlobUrl(context, $"assets/{asset["Guid"]}/render-data")
        });

        app.MapGet("v1/assets/{guid:guid}/upload", (Guid guid, HttpContext context) => IsAuthorized(context, store)
            ? Json(new JsonObject
            {
                ["Guid"] = guid.ToString(),
                ["RenderDataUploadUrl"] = BlobUrl(context, $"assets/{guid}/render-data"),
                ["ThumbnailUploadUrl"] = BlobUrl(context, $"assets/{guid}/thumbnail"),
                ["OutlineUploadUrl"] = BlobUrl(context, $"assets/{guid}/outline")
            })
            : Results.Unauthorized());

        app.MapGet("v1/icons/{guid:guid}/upload", (Guid guid, HttpContext context) => IsAuthorized(context, store)
            ? Json(new JsonObject { ["Guid"] = guid.ToString(), ["IconUploadUrl"] = BlobUrl(context, $"icons/{guid}") })
            : Results.Unauthorized());

        app.MapPost("v1/assets/query", Handler(async context =>
        {
            var query = (JsonObject)await ReadJsonAsync(context.Request);
            var matches = assets.All().Where(a => JsonFilter.Matches(query, a)).ToList();
            var otherFilters = (JsonObject)query.DeepClone();
            otherFilters.Remove("Category");
            var categoryHits = Hits(assets.All().Where(a => JsonFilter.Matches(otherFilters, a)).Select(a => a["CategoryGuid"]?.ToString()));
            // The chosen category is always offered, with 0 hits when nothing matches.
            foreach (var chosen in query["Category"]?["Guids"]?.AsArray() ?? [])
            {
                categoryHits[chosen.ToString()] ??= 0;
            }

            var page = RecordRoutes.Page(matches.Select(a => AssetView(a, context)).ToList(), query["PageIndex"]?.GetValue<int>() ?? 0, query["PageSize"]?.GetValue<int>() ?? 0);
            return Json(new JsonObject
            {
                ["PageIndex"] = page["Page"]?.DeepClone(),
                ["PageSize"] = page["PageSize"]?.DeepClone(),
                ["TotalCount"] = matches.Count,
                ["CategoryHits"] = categoryHits,
                ["TagHits"] = Hits(matches.SelectMany(a => a["TagGuids"]?.AsArray().Select(t => t.ToString()) ?? [])),
                ["Values"] = page["Values"]?.DeepClone()
            });
        }));

        app.MapGet("v1/access-codes/state", (string accessCode) => Json(new JsonObject
        {
            ["IsValid"] = store.Collection("access-groups").All().Any(g => g["AccessCode"]?.ToString() == accessCode)
        }));
    }

    /// <summary>
    /// The stored metadata plus the addresses of its thumbnail and outline.
    /// </summary>
    public static JsonObject AssetView(JsonObject asset, HttpContext context)
    {
        asset["ThumbnailUrl"] = BlobUrl(context, $"assets/{asset["Guid"]}/thumbnail");
        asset["OutlineUrl"] = BlobUrl(context, $"assets/{asset["Guid"]}/outline");
        return asset;
    }

    private static JsonObject Hits(IEnumerable<string> keys)
    {
        var hits = new JsonObject();
        foreach (var group in keys.Where(k => k != null).GroupBy(k => k))
        {
            hits[group.Key] = group.Count();
        }

        return hits;
    }
}
