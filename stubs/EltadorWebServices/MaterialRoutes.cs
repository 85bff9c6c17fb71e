// Stands in for the product's material service (api/v1/...). Materials come from the tests' seeding call:
//   POST test/materials {"Guid","Revision","Category","CategoryName","Names":{"en-US":..},"AccessCodes":[..],
//                        "Thumbnail":base64,"Package":base64}
//   POST api/v1/materials/filtered       query (Language, Text, Category, AccessCodes) -> hits and hits per category
//   GET  api/v1/materials/filtered?accessCode&language, GET api/v1/materials/{guid}/{language},
//   POST api/v1/materials {MaterialGuids, Language}, GET api/v1/materials/packages/{guid}, POST api/v1/materials/packages
//   GET  api/v1/access-codes/state?accessCode=
// Materials with access codes are found only with one of their codes.
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using static EltadorWebServices.StandInServer;

namespace EltadorWebServices;

public static class MaterialRoutes
{
    public static void Map(WebApplication app, StandInStore store)
    {
        var materials = store.Collection("materials");

        app.MapPost("test/materials", Handler(async context =>
        {
            var material = (JsonObject)await ReadJsonAsync(context.Request);
            var guid = ToGuid(material["Guid"]);
            store.Blobs[$"materials/{guid}/thumbnail"] = Convert.FromBase64String(material["Thumbnail"]?.ToString() ?? string.Empty);
            store.Blobs[$"materials/{guid}/package"] = Convert.FromBase64String(material["Package"]?.ToString() ?? string.Empty);
            material.Remove("Thumbnail");
            material.Remove("Package");
            materials.Upsert(guid, material);
            return Results.NoContent();
        }));

        IEnumerable<string> Codes(JsonObject material) => material["AccessCodes"]?.AsArray().Select(c => c.ToString()) ?? [];

        JsonObject MetaData(JsonObject material, string language, HttpContext context) => new()
        {
            ["Guid"] = material["Guid"]?.DeepClone(),
            ["Revision"] = material["Revision"]?.DeepClone() ?? 1,
            ["Name"] = Text(material["Names"], language),
            ["Language"] = language,
            ["ThumbnailDownloadUrl"] = BlobUrl(context, $"materials/{material["Guid"]}/thumbnail"),
            ["PackageDownloadUrl"] = BlobUrl(context, $"materials/{material["Guid"]}/package")
        };

        JsonObject Package(Guid guid, HttpContext context) => new() { ["DownloadUrl"] = BlobUrl(context, $"materials/{guid}/package") };

        JsonArray Array(IEnumerable<JsonNode> nodes) => new(nodes.ToArray());

        app.MapPost("api/v1/materials/filtered", Handler(async context =>
        {
            var query = await ReadJsonAsync(context.Request);
            var language = query["Language"]?.ToString();
            var text = query["Text"]?.ToString();
            var category = ToGuid(query["Category"]);
            var codes = query["AccessCodes"]?.AsArray().Select(c => c.ToString()).ToHashSet() ?? new();
            var matches = materials.All().Where(m =>
                (!Codes(m).Any() || Codes(m).Any(codes.Contains))
                && (category == Guid.Empty || ToGuid(m["Category"]) == category)
                && (string.IsNullOrEmpty(text) || (Text(m["Names"], language) ?? string.Empty).Contains(text, StringComparison.OrdinalIgnoreCase))).ToList();
            return Json(new JsonObject
            {
                ["TotalHits"] = matches.Count,
                ["MaterialItems"] = Array(matches.Select(m => new JsonObject { ["Identifier"] = m["Guid"]?.DeepClone(), ["Revision"] = m["Revision"]?.DeepClone() ?? 1 })),
                ["CategoryHits"] = Array(matches.GroupBy(m => ToGuid(m["Category"])).Select(g => new JsonObject
                {
                    ["CategoryGuid"] = g.Key.ToString(),
                    ["Name"] = g.First()["CategoryName"]?.DeepClone(),
                    ["NumberOfHits"] = g.Count()
                }))
            });
        }));

        app.MapGet("api/v1/materials/filtered", (string accessCode, string language, HttpContext context) =>
            Json(Array(materials.All().Where(m => Codes(m).Contains(accessCode)).Select(m => MetaData(m, language, context)))));

        app.MapGet("api/v1/materials/{guid:guid}/{language}", (Guid guid, string language, HttpContext context) =>
            materials.Get(guid) is { } material ? Json(MetaData(material, language, context)) : Results.NotFound());

        app.MapPost("api/v1/materials", Handler(async context =>
        {
            var request = await ReadJsonAsync(context.Request);
            var language = request["Language"]?.ToString();
            return Json(Array(request["MaterialGuids"].AsArray().Select(ToGuid).Select(materials.Get).Where(m => m != null)
                .Select(m => MetaData(m, language, context))));
        }));

        app.MapGet("api/v1/materials/packages/{guid:guid}", (Guid guid, HttpContext context) =>
            materials.Get(guid) != null ? Json(Package(guid, context)) : Results.NotFound());

        app.MapPost("api/v1/materials/packages", Handler(async context =>
            Json(Array((await ReadJsonAsync(context.Request)).AsArray().Select(ToGuid).Where(g => materials.Get(g) != null)
                .Select(g => Package(g, context))))));

        app.MapGet("api/v1/access-codes/state", (string accessCode) =>
            Json(new JsonObject { ["IsValid"] = materials.All().Any(m => Codes(m).Contains(accessCode)) }));
    }
}
