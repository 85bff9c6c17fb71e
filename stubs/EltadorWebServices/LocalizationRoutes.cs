// Stands in for the product's localization service: schema (groups, terms, languages), pending texts that get
// published, and the translation views over both sets of texts.
//   v1/schema/groups, v1/schema/terms, v1/texts, v1/published/texts   stored collections (see RecordRoutes)
//   PUT  v1/schema/languages/{iso} | v1/schema/languages               ensure languages by culture name
//   POST v1/texts/clone {SourceReferenceGuid, TargetReferenceGuid}     copies a reference's texts
//   POST v1/texts/publish {Filter}                                     copies the matching pending texts to the published ones
//   v1/translations/... and v1/published/translations/...:
//     GET {ref}/terms/{term}/texts/{iso}, GET {ref}/terms/{term}, GET {ref}, POST filtered,
//     POST|PUT|PATCH {ref}/terms/{term} {"iso": "text"}, POST|PUT|PATCH (root) {"iso": [{ReferenceGuid, Terms}]}
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using static EltadorWebServices.StandInServer;

namespace EltadorWebServices;

public static class LocalizationRoutes
{
    public static void Map(WebApplication app, StandInStore store)
    {
        RecordRoutes.MapCrud(app, "v1/schema/groups", store, "groups");
        RecordRoutes.MapCrud(app, "v1/schema/terms", store, "terms");
        MapLanguages(app, store);

        var pending = store.Collection("texts");
        var published = store.Collection("published-texts");
        pending.OnWrite = published.OnWrite = (text, created) => text[created ? "CreatedAt" : "ModifiedAt"] = DateTime.UtcNow.ToString("o");
        RecordRoutes.MapCrud(app, "v1/texts", store, "texts");
        RecordRoutes.MapCrud(app, "v1/published/texts", store, "published-texts");

        app.MapPost("v1/texts/clone", Handler(async context =>
        {
            if (!IsAuthorized(context, store))
            {
                return Results.Unauthorized();
            }

            var request = await ReadJsonAsync(context.Request);
            var target = request["TargetReferenceGuid"]?.DeepClone();
            var sources = pending.All().Where(t => ToGuid(t["ReferenceGuid"]) == ToGuid(request["SourceReferenceGuid"])).ToList();
            return Json(new JsonArray(sources.Select(t => (JsonNode)pending.Upsert(Guid.NewGuid(), new JsonObject
            {
                ["TermGuid"] = t["TermGuid"]?.DeepClone(),
                ["IsoCode"] = t["IsoCode"]?.DeepClone(),
                ["Text"] = t["Text"]?.DeepClone(),
                ["ReferenceGuid"] = target?.DeepClone()
            })).ToArray()));
        }));

        app.MapPost("v1/texts/publish", Handler(async context =>
        {
            if (!IsAuthorized(context, store))
            {
                return Results.Unauthorized();
            }

            var filter = (await ReadJsonAsync(context.Request))?["Filter"] as JsonObject;
            var texts = pending.All().Where(t => JsonFilter.Matches(filter, t)).ToList();
            return Json(new JsonArray(texts.Select(t => (JsonNode)published.Upsert(ToGuid(t["Guid"]), t)).ToArray()));
        }));

        MapTranslations(app, store, "v1/translations", pending);
        MapTranslations(app, store, "v1/published/translations", published);
    }

    private static void MapLanguages(WebApplication app, StandInStore store)
    {
        var languages = store.Collection("languages");
        RecordRoutes.MapRead(app, "v1/schema/languages", languages.All);

        JsonObject Ensure(JsonNode request)
        {
            var isoCode = request["IsoCode"]?.ToString();
            var existing = languages.All().FirstOrDefault(l => string.Equals(l["IsoCode"]?.ToString(), isoCode, StringComparison.OrdinalIgnoreCase));
            return languages.Upsert(existing == null ? Guid.NewGuid() : ToGuid(existing["Guid"]), new JsonObject { ["IsoCode"] = isoCode });
        }

        app.MapPut("v1/schema/languages/{isoCode}", Handler(async context => IsAuthorized(context, store)
            ? Json(Ensure(await ReadJsonAsync(context.Request)))
            : Results.Unauthorized()));

        app.MapPut("v1/schema/languages", Handler(async context => IsAuthorized(context, store)
            ? Json(new JsonArray((await ReadJsonAsync(context.Request)).AsArray().Select(r => (JsonNode)Ensure(r)).ToArray()))
            : Results.Unauthorized()));
    }

    private static void MapTranslations(WebApplication app, StandInStore store, string prefix, RecordCollection texts)
    {
        IEnumerable<JsonObject> Of(Guid reference, Guid? term = null) => texts.All()
            .Where(t => ToGuid(t["ReferenceGuid"]) == reference && (term == null || ToGuid(t["TermGuid"]) == term));

        JsonObject Localized(IEnumerable<JsonObject> items)
        {
            var localized = new JsonObject();
            foreach (var text in items)
            {
                localized[text["IsoCode"].ToString()] = text["Text"]?.DeepClone();
            }

            return localized;
        }

        JsonObject Collection(IEnumerable<JsonObject> items)
        {
            var collection = new JsonObject();
            foreach (var language in items.GroupBy(t => t["IsoCode"].ToString()))
            {
                collection[language.Key] = new JsonArray(language.GroupBy(t => t["ReferenceGuid"].ToString()).Select(reference =>
                {
                    var terms = new JsonObject();
                    foreach (var text in reference)
                    {
                        terms[text["TermGuid"].ToString()] = new JsonObject
                        {
                            ["Text"] = text["Text"]?.DeepClone(),
                            ["CreatedAt"] = text["CreatedAt"]?.DeepClone(),
                            ["ModifiedAt"] = text["ModifiedAt"]?.DeepClone()
                        };
                    }

                    return (JsonNode)new JsonObject { ["ReferenceGuid"] = reference.Key, ["Terms"] = terms };
                }).ToArray());
            }

            return collection;
        }

        // Writes one text, replacing the one held for the same reference, term and language.
        JsonObject Write(Guid reference, Guid term, string isoCode, JsonNode text)
        {
            var existing = Of(reference, term).FirstOrDefault(t => string.Equals(t["IsoCode"]?.ToString(), isoCode, StringComparison.OrdinalIgnoreCase));
            return texts.Upsert(existing == null ? Guid.NewGuid() : ToGuid(existing["Guid"]), new JsonObject
            {
                ["ReferenceGuid"] = reference.ToString(),
                ["TermGuid"] = term.ToString(),
                ["IsoCode"] = isoCode,
                ["Text"] = text?.DeepClone()
            });
        }

        app.MapGet($"{prefix}/{{reference:guid}}/terms/{{term:guid}}/texts/{{isoCode}}", (Guid reference, Guid term, string isoCode) =>
            Of(reference, term).FirstOrDefault(t => string.Equals(t["IsoCode"]?.ToString(), isoCode, StringComparison.OrdinalIgnoreCase)) is { } text
                ? Json(text["Text"]?.DeepClone())
                : Results.NotFound());

        app.MapGet($"{prefix}/{{reference:guid}}/terms/{{term:guid}}", (Guid reference, Guid term) => Json(Localized(Of(reference, term))));

        app.MapGet($"{prefix}/{{reference:guid}}", (Guid reference) =>
        {
            var result = new JsonObject();
            foreach (var term in Of(reference).GroupBy(t => t["TermGuid"].ToString()))
            {
                result[term.Key] = Localized(term);
            }

            return Json(result);
        });

        app.MapPost($"{prefix}/filtered", Handler(async context =>
        {
            var filter = (await ReadJsonAsync(context.Request)) as JsonObject;
            return Json(Collection(texts.All().Where(t => JsonFilter.Matches(filter, t))));
        }));

        var methods = new[] { "POST", "PUT", "PATCH" };
        app.MapMethods($"{prefix}/{{reference:guid}}/terms/{{term:guid}}", methods, async (Guid reference, Guid term, HttpContext context) =>
        {
            if (!IsAuthorized(context, store))
            {
                return Results.Unauthorized();
            }

            var localized = (JsonObject)await ReadJsonAsync(context.Request);
            return Json(Localized(localized.Select(p => Write(reference, term, p.Key, p.Value)).ToList()));
        });

        app.MapMethods(prefix, methods, Handler(async context =>
        {
            if (!IsAuthorized(context, store))
            {
                return Results.Unauthorized();
            }

            var collection = (JsonObject)await ReadJsonAsync(context.Request);
            var written = new List<JsonObject>();
            foreach (var (isoCode, items) in collection)
            {
                foreach (var item in items.AsArray())
                {
                    foreach (var (term, text) in item["Terms"].AsObject())
                    {
                        written.Add(Write(ToGuid(item["ReferenceGuid"]), Guid.Parse(term), isoCode, text?["Text"]));
                    }
                }
            }

            return Json(Collection(written));
        }));
    }
}
