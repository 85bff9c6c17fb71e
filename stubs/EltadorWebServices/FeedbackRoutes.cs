// Stands in for the product's feedback and click-tracking services.
// Feedback service (feedback/v1/):
//   POST CreateJiraTicket {FeedbackData}  opens a request: {Id, UploadUrl} (the file is put to the blob address)
//   POST ConfirmJiraTicket/{id}           finishes it once its file is stored (409 before, 404 for an unknown id)
// Click-tracking service (clicktracking/v1/): POST reports {report}  stores one batch of user actions.
// Read back by the tests: GET test/feedback (requests with their data, file size and state), GET test/clicktracking.
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using static EltadorWebServices.StandInServer;

namespace EltadorWebServices;

public static class FeedbackRoutes
{
    public static void Map(WebApplication app, StandInStore store)
    {
        var requests = store.Collection("feedback");
        var reports = store.Collection("clicktracking-reports");
        var idLock = new Lock();

        JsonObject Request(long id) => requests.All().FirstOrDefault(r => r["Id"]!.GetValue<long>() == id);

        app.MapPost("feedback/v1/CreateJiraTicket", Handler(async context =>
        {
            var data = await ReadJsonAsync(context.Request);
            if (data is not JsonObject)
            {
                return Results.BadRequest();
            }

            long id;
            lock (idLock)
            {
                id = requests.All().Count + 1;
                requests.Upsert(Guid.NewGuid(), new JsonObject { ["Id"] = id, ["Data"] = data, ["Finished"] = false });
            }

            return Json(new JsonObject { ["Id"] = id, ["UploadUrl"] = BlobUrl(context, $"feedback/{id}") });
        }));

        app.MapPost("feedback/v1/ConfirmJiraTicket/{id:long}", (long id) =>
        {
            var request = Request(id);
            if (request == null)
            {
                return Results.NotFound();
            }

            if (!store.Blobs.ContainsKey($"feedback/{id}"))
            {
                return Results.Conflict("No file was put for this request.");
            }

            requests.Upsert(ToGuid(request["Guid"]), new JsonObject { ["Finished"] = true });
            return Results.Ok();
        });

        app.MapGet("test/feedback", () => Json(new JsonArray(requests.All().Select(request =>
        {
            request["FileSize"] = store.Blobs.TryGetValue($"feedback/{request["Id"]}", out var file) ? file.Length : null;
            return (JsonNode)request;
        }).ToArray())));

        app.MapPost("clicktracking/v1/reports", Handler(async context =>
        {
            var report = await ReadJsonAsync(context.Request);
            if (report == null)
            {
                return Results.BadRequest();
            }

            reports.Upsert(Guid.NewGuid(), new JsonObject { ["Report"] = report, ["ReceivedAt"] = DateTime.UtcNow });
            return Results.NoContent();
        }));

        app.MapGet("test/clicktracking", () => Json(new JsonArray(reports.All().Select(r => r["Report"]!.DeepClone()).ToArray())));
    }
}
