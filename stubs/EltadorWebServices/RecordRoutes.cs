// Stands in for the product's web services: the routes every collection shares (CrudApiClient, ReadOnlyApiClient):
//   GET {prefix}/{guid}, POST {prefix}/filtered/range, POST {prefix}/filtered/keys, GET {prefix}/paged?page&pageSize&filter
//   and, for writable collections, POST/PUT/PATCH/DELETE {prefix}/{guid} and {prefix} (ranges), which need a token.
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using static EltadorWebServices.StandInServer;

namespace EltadorWebServices;

public static class RecordRoutes
{
    /// <summary>
    /// Maps the read routes over <paramref name="source"/>; <paramref name="view"/> shapes each record for the response.
    /// </summary>
    public static void MapRead(WebApplication app, string prefix, Func<List<JsonObject>> source, Func<JsonObject, HttpContext, JsonObject> view = null)
    {
        view ??= (record, _) => record;
        JsonObject Find(Guid guid) => source().FirstOrDefault(r => ToGuid(r["Guid"]) == guid);

        app.MapGet($"{prefix}/{{guid:guid}}", (Guid guid, HttpContext context) =>
            Find(guid) is { } record ? Json(view(record, context)) : Results.NotFound());

        app.MapPost($"{prefix}/filtered/range", Handler(async context =>
        {
            var guids = (await ReadJsonAsync(context.Request))?.AsArray().Select(ToGuid).ToHashSet() ?? new();
            return Json(new JsonArray(source().Where(r => guids.Contains(ToGuid(r["Guid"]))).Select(r => (JsonNode)view(r, context)).ToArray()));
        }));

        app.MapPost($"{prefix}/filtered/keys", Handler(async context =>
        {
            var filter = (await ReadJsonAsync(context.Request)) as JsonObject;
            return Json(new JsonArray(source().Where(r => JsonFilter.Matches(filter, r)).Select(r => (JsonNode)r["Guid"].DeepClone()).ToArray()));
        }));

        app.MapGet($"{prefix}/paged", (HttpContext context, int page, int pageSize, string filter) =>
        {
            var matches = source().Where(r => JsonFilter.Matches(filter == null ? null : JsonNode.Parse(filter) as JsonObject, r)).ToList();
            return Json(Page(matches.Select(r => view(r, context)).ToList(), page, pageSize));
        });
    }

    /// <summary>
    /// Maps the read routes and the write routes of a stored collection.
    /// </summary>
    public static void MapCrud(WebApplication app, string prefix, StandInStore store, string collectionName, Func<JsonObject, HttpContext, JsonObject> view = null)
    {
        var collection = store.Collection(collectionName);
        view ??= (record, _) => record;
        MapRead(app, prefix, collection.All, view);

        foreach (var method in new[] { "POST", "PUT", "PATCH" })
        {
            app.MapMethods($"{prefix}/{{guid:guid}}", new[] { method }, async (Guid guid, HttpContext context) =>
            {
                if (!IsAuthorized(context, store))
                {
                    return Results.Unauthorized();
                }

                var values = (JsonObject)await ReadJsonAsync(context.Request);
                return Json(view(collection.Upsert(guid, values), context));
            });

            app.MapMethods(prefix, new[] { method }, Handler(async context =>
            {
                if (!IsAuthorized(context, store))
                {
                    return Results.Unauthorized();
                }

                var requests = (await ReadJsonAsync(context.Request)).AsArray();
                return Json(new JsonArray(requests.Select(r => (JsonNode)view(collection.Upsert(ToGuid(r["Guid"]), r.AsObject()), context)).ToArray()));
            }));
        }

        app.MapDelete($"{prefix}/{{guid:guid}}", (Guid guid, HttpContext context) =>
            IsAuthorized(context, store) ? Json(JsonValue.Create(collection.Remove(guid))) : Results.Unauthorized());

        app.MapDelete(prefix, Handler(async context =>
        {
            if (!IsAuthorized(context, store))
            {
                return Results.Unauthorized();
            }

            var guids = (await ReadJsonAsync(context.Request)).AsArray().Select(ToGuid);
            return Json(JsonValue.Create(guids.Count(collection.Remove)));
        }));
    }

    /// <summary>
    /// One page (counted from 0) as a PaginationResult; a page size of 0 or less gives everything.
    /// </summary>
    public static JsonObject Page(List<JsonObject> records, int page, int pageSize)
    {
        var values = pageSize <= 0 ? records : records.Skip((int)Math.Min(int.MaxValue, (long)page * pageSize)).Take(pageSize).ToList();
        return new JsonObject
        {
            ["Page"] = page,
            ["PageSize"] = pageSize,
            ["TotalCount"] = records.Count,
            ["Values"] = new JsonArray(values.Select(v => (JsonNode)v).ToArray())
        };
    }
}
