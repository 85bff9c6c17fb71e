// Stands in for the product's legacy asset service (api/...), answered from the same stored assets, categories, tags
// and icons as v1, with names in the requested language:
//   api/assets/get-metadata-by-id/v2, validate-assets/v2, request-multiple-downloads/v2, get-multiple-revisions/v2,
//   asset-states, update-asset-state, request-upload, upload-complete; api/query/query-meta/v2; api/categories/;
//   api/database/request-category-guids|names/v2, request-tag-guids|names/v2, request-tags; api/icons/, api/icons/filtered
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using static EltadorWebServices.StandInServer;

namespace EltadorWebServices;

public static class LegacyAssetRoutes
{
    public static void Map(WebApplication app, StandInStore store)
    {
        var assets = store.Collection("assets");
        var categories = store.Collection("categories");
        var tags = store.Collection("tags");
        var icons = store.Collection("icons");

        async Task<HashSet<Guid>> ReadGuidsAsync(HttpRequest request) =>
            (await ReadJsonAsync(request)).AsArray().Select(ToGuid).ToHashSet();

        async Task<List<string>> ReadNamesAsync(HttpRequest request) =>
            (await ReadJsonAsync(request)).AsArray().Select(n => n.ToString()).ToList();

        JsonArray Array(IEnumerable<JsonNode> nodes) => new(nodes.ToArray());

        app.MapGet("api/assets/get-metadata-by-id/v2", (Guid identifier, string language, HttpContext context) =>
        {
            var asset = assets.Get(identifier);
            if (asset == null)
            {
                return Results.NotFound();
            }

            var outline = store.Blobs.TryGetValue($"assets/{identifier}/outline", out var data) ? JsonNode.Parse(data) : null;
            return Json(new JsonObject
            {
                ["Revision"] = asset["Revision"]?.DeepClone(),
                ["Name"] = Text(asset["Name"], language),
                ["Description"] = Text(asset["Description"], language),
                ["Category"] = asset["CategoryGuid"]?.DeepClone(),
                ["Tags"] = asset["TagGuids"]?.DeepClone(),
                ["ContentProvider"] = asset["ContentProviderGuid"]?.DeepClone() ?? Guid.Empty.ToString(),
                ["Outline"] = outline,
                ["Language"] = language,
                ["ThumbnailDownloadUrl"] = BlobUrl(context, $"assets/{identifier}/thumbnail")
            });
        });

        app.MapPost("api/query/query-meta/v2", async (string language, HttpContext context) =>
        {
            var query = await ReadJsonAsync(context.Request);
            var text = query["Query"]?.ToString();
            var category = ToGuid(query["Category"]);
            var wantedTags = query["Tags"]?.AsArray().Select(t => t.ToString()).ToHashSet() ?? new();
            var matches = assets.All().Where(a =>
                (string.IsNullOrEmpty(text) || (Text(a["Name"], language) ?? string.Empty).Contains(text, StringComparison.OrdinalIgnoreCase))
                && (category == Guid.Empty || ToGuid(a["CategoryGuid"]) == category)
                && (wantedTags.Count == 0 || (a["TagGuids"]?.AsArray().Any(t => wantedTags.Contains(t.ToString())) ?? false))).ToList();
            var pageSize = query["PageSize"]?.GetValue<int>() ?? 0;
            var page = pageSize <= 0 ? matches : matches.Skip((query["PageIndex"]?.GetValue<int>() ?? 0) * pageSize).Take(pageSize).ToList();
            return Json(new JsonObject
            {
                ["AssetItems"] = Array(page.Select(a => new JsonObject { ["Identifier"] = a["Guid"]?.DeepClone(), ["Revision"] = a["Revision"]?.DeepClone() })),
                ["Metadata"] = new JsonObject
                {
                    ["TotalHits"] = matches.Count,
                    ["TagHits"] = Array(matches.SelectMany(a => a["TagGuids"]?.AsArray().Select(t => ToGuid(t)) ?? []).GroupBy(g => g)
                        .Select(g => new JsonObject { ["Identifier"] = g.Key.ToString(), ["Name"] = Text(tags.Get(g.Key)?["Name"], language), ["Count"] = g.Count() })),
                    ["CategoryHits"] = Array(matches.GroupBy(a => ToGuid(a["CategoryGuid"]))
                        .Select(g => new JsonObject
                        {
                            ["Identifier"] = g.Key.ToString(),
                            ["IconGuid"] = categories.Get(g.Key)?["IconGuid"]?.DeepClone(),
                            ["Name"] = Text(categories.Get(g.Key)?["Name"], language),
                            ["Count"] = g.Count()
                        }))
                }
            });
        });

        app.MapPost("api/assets/validate-assets/v2", Handler(async context =>
            Json(Array((await ReadGuidsAsync(context.Request)).Where(g => assets.Get(g) != null).Select(g => JsonValue.Create(g.ToString()))))));

        app.MapPost("api/assets/request-multiple-downloads/v2", Handler(async context =>
            Json(Array((await ReadGuidsAsync(context.Request)).Where(g => assets.Get(g) != null)
                .Select(g => new JsonObject { ["Identifier"] = g.ToString(), ["Url"] = BlobUrl(context, $"assets/{g}/render-data") })))));

        app.MapPost("api/assets/get-multiple-revisions/v2", Handler(async context =>
            Json(Array((await ReadGuidsAsync(context.Request)).Select(assets.Get).Where(a => a != null)
                .Select(a => new JsonObject { ["Identifier"] = a["Guid"]?.DeepClone(), ["Revision"] = a["Revision"]?.DeepClone() })))));

        app.MapGet("api/assets/asset-states", () =>
            Json(Array(assets.All().Select(a => new JsonObject { ["AssetId"] = a["Guid"]?.DeepClone(), ["State"] = a["State"]?.DeepClone() ?? 0 }))));

        app.MapPut("api/assets/update-asset-state", Handler(async context =>
        {
            if (!IsAuthorized(context, store))
            {
                return Results.Unauthorized();
            }

            foreach (var state in (await ReadJsonAsync(context.Request)).AsArray())
            {
                assets.Upsert(ToGuid(state["AssetId"]), new JsonObject { ["State"] = state["State"]?.DeepClone() });
            }

            return Results.Ok();
        }));

        app.MapGet("api/assets/request-upload", (Guid identifier, HttpContext context) => IsAuthorized(context, store)
            ? Json(new JsonObject { ["Identifier"] = identifier.ToString(), ["TargetUri"] = BlobUrl(context, $"assets/{identifier}/render-data") })
            : Results.Unauthorized());

        app.MapPut("api/assets/upload-complete", Handler(async context =>
        {
            if (!IsAuthorized(context, store))
            {
                return Results.Unauthorized();
            }

            var upload = await ReadJsonAsync(context.Request);
            var guid = ToGuid(upload["Id"]);
            if (upload["Thumbnail"] != null)
            {
                store.Blobs[$"assets/{guid}/thumbnail"] = Convert.FromBase64String(upload["Thumbnail"].ToString());
            }

            if (upload["PlaceholderGeometry"] != null)
            {
                store.Blobs[$"assets/{guid}/outline"] = System.Text.Encoding.UTF8.GetBytes(upload["PlaceholderGeometry"].ToJsonString());
            }

            assets.Upsert(guid, new JsonObject
            {
                ["Name"] = new JsonObject { ["en-US"] = upload["Name"]?.DeepClone() },
                ["Description"] = new JsonObject { ["en-US"] = upload["Description"]?.DeepClone() },
                ["CategoryGuid"] = upload["Category"]?.DeepClone(),
                ["TagGuids"] = upload["Tags"]?.DeepClone(),
                ["ContentProviderGuid"] = upload["ContentProvider"]?.DeepClone()
            });
            return Results.Ok();
        }));

        app.MapGet("api/categories", (string language) =>
            Json(Array(categories.All().Select(c => new JsonObject
            {
                ["Identifier"] = c["Guid"]?.DeepClone(),
                ["Name"] = Text(c["Name"], language),
                ["IconGuid"] = c["IconGuid"]?.DeepClone()
            }))));

        app.MapPost("api/database/request-category-guids/v2", async (string language, HttpContext context) =>
        {
            var names = await ReadNamesAsync(context.Request);
            return Json(Array(names.SelectMany(n => categories.All().Where(c => Text(c["Name"], language) == n).Take(1))
                .Select(c => c["Guid"]?.DeepClone())));
        });

        app.MapPost("api/database/request-category-names/v2", async (string language, HttpContext context) =>
            Json(Array((await ReadGuidsAsync(context.Request)).Select(categories.Get).Where(c => c != null)
                .Select(c => JsonValue.Create(Text(c["Name"], language))))));

        JsonObject TagPair(JsonObject tag, string language) => new() { ["Item1"] = tag["Guid"]?.DeepClone(), ["Item2"] = Text(tag["Name"], language) };

        app.MapPost("api/database/request-tag-guids/v2", async (string language, HttpContext context) =>
        {
            var names = await ReadNamesAsync(context.Request);
            return Json(Array(tags.All().Where(t => names.Contains(Text(t["Name"], language))).Select(t => t["Guid"]?.DeepClone())));
        });

        app.MapPost("api/database/request-tag-names/v2", async (string language, HttpContext context) =>
            Json(Array((await ReadGuidsAsync(context.Request)).Select(tags.Get).Where(t => t != null).Select(t => TagPair(t, language)))));

        app.MapGet("api/database/request-tags", (string language) => Json(Array(tags.All().Select(t => TagPair(t, language)))));

        JsonObject IconDownload(JsonObject icon, HttpContext context) =>
            new() { ["Identifier"] = icon["Guid"]?.DeepClone(), ["Url"] = BlobUrl(context, $"icons/{icon["Guid"]}") };

        app.MapGet("api/icons", (HttpContext context) => Json(Array(icons.All().Select(i => IconDownload(i, context)))));

        app.MapPost("api/icons/filtered", Handler(async context =>
            Json(Array((await ReadGuidsAsync(context.Request)).Select(icons.Get).Where(i => i != null).Select(i => IconDownload(i, context))))));
    }
}
