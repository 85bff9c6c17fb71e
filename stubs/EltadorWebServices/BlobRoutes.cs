// Stands in for the product's file storage behind pre-signed upload and download addresses.
//   PUT blobs/{key} stores the body, GET blobs/{key} returns it (404 when absent).
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace EltadorWebServices;

public static class BlobRoutes
{
    public static void Map(WebApplication app, StandInStore store)
    {
        app.MapPut("blobs/{**key}", async (string key, HttpContext context) =>
        {
            using var buffer = new MemoryStream();
            await context.Request.Body.CopyToAsync(buffer);
            store.Blobs[key] = buffer.ToArray();
            return Results.Ok();
        });

        app.MapGet("blobs/{**key}", (string key) =>
            store.Blobs.TryGetValue(key, out var data) ? Results.Bytes(data, "application/octet-stream") : Results.NotFound());
    }
}
