// Stands in for BIM Track, which the BIM Track project picker calls: its sign-in service (a plain one: every
// authorization request of a client is granted, as for a user who is already signed in there) and the hubs and projects
// of its web API, which are what is posted under /bimtrack/. Each host is served under a path named after it.
//   POST bimtrack/hubs [{"Id","Name","Projects":[{"Id","Name"}]}]      adds (or replaces) hubs with their projects
//   GET  auth.bimtrackapp.co/connect/authorize?response_type=code&client_id&redirect_uri&state
//        302 to redirect_uri with code and state; with another response type or no client, error instead of code
//   POST auth.bimtrackapp.co/connect/token (form) grant_type=authorization_code&code or grant_type=refresh_token&refresh_token
//        200 {"access_token","refresh_token","expires_in"}; 400 {"error":"invalid_grant"} for a code or refresh token it did not give
//   GET  api.bimtrackapp.co/v3/hubs                    200 [{"Id","Name"}], 401 without a token it gave
//   GET  api.bimtrackapp.co/v3/hubs/{hubId}/projects   200 [{"Id","Name"}], 401 without a token it gave, 404 for an unknown hub
using System.Collections.Concurrent;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.WebUtilities;
using static EltadorWebServices.StandInServer;

namespace EltadorWebServices;

public static class BimTrackRoutes
{
    private const int TokenLifetimeSeconds = 3600;

    public static void Map(WebApplication app, StandInStore store)
    {
        var hubs = new ConcurrentDictionary<int, JsonObject>();
        var codes = new ConcurrentDictionary<string, bool>();
        var refreshTokens = new ConcurrentDictionary<string, bool>();
        var accessTokens = new ConcurrentDictionary<string, bool>();

        app.MapPost("/bimtrack/hubs", Handler(async context =>
        {
            foreach (JsonObject hub in (await ReadJsonAsync(context.Request))!.AsArray().OfType<JsonObject>())
                hubs[(int)hub["Id"]!] = hub;
            return Results.NoContent();
        }));

        app.MapGet("/auth.bimtrackapp.co/connect/authorize", (string response_type, string client_id, string redirect_uri, string state) =>
        {
            if (string.IsNullOrEmpty(redirect_uri))
                return Results.BadRequest();

            var answer = new Dictionary<string, string> { ["state"] = state };
            if (response_type != "code")
                answer["error"] = "unsupported_response_type";
            else if (string.IsNullOrEmpty(client_id))
                answer["error"] = "unauthorized_client";
            else
                codes[answer["code"] = NewToken()] = true;
            return Results.Redirect(QueryHelpers.AddQueryString(redirect_uri, answer));
        });

        app.MapPost("/auth.bimtrackapp.co/connect/token", async (HttpRequest request) =>
        {
            IFormCollection form = await request.ReadFormAsync();
            bool granted = (string)form["grant_type"] switch
            {
                "authorization_code" => codes.TryRemove(form["code"].ToString(), out _),
                "refresh_token" => refreshTokens.TryRemove(form["refresh_token"].ToString(), out _),
                _ => false
            };
            if (!granted)
                return Results.Json(new { error = "invalid_grant" }, statusCode: 400);

            string accessToken = NewToken(), refreshToken = NewToken();
            accessTokens[accessToken] = true;
            refreshTokens[refreshToken] = true;
            return Json(new JsonObject { ["access_token"] = accessToken, ["refresh_token"] = refreshToken, ["expires_in"] = TokenLifetimeSeconds });
        });

        bool SignedIn(HttpContext context) =>
            context.Request.Headers.Authorization.ToString() is var header && header.StartsWith("Bearer ", StringComparison.Ordinal) &&
            accessTokens.ContainsKey(header["Bearer ".Length..]);

        app.MapGet("/api.bimtrackapp.co/v3/hubs", (HttpContext context) => !SignedIn(context)
            ? Results.Unauthorized()
            : Json(new JsonArray(hubs.Values.OrderBy(h => (int)h["Id"]!).Select(h => (JsonNode)new JsonObject { ["Id"] = h["Id"]!.DeepClone(), ["Name"] = h["Name"]?.DeepClone() }).ToArray())));

        app.MapGet("/api.bimtrackapp.co/v3/hubs/{hubId:int}/projects", (HttpContext context, int hubId) =>
        {
            if (!SignedIn(context))
                return Results.Unauthorized();
            return hubs.TryGetValue(hubId, out JsonObject hub)
                ? Json(hub["Projects"]?.DeepClone() ?? new JsonArray())
                : Results.NotFound();
        });
    }

    private static string NewToken() => Convert.ToHexString(Guid.NewGuid().ToByteArray());
}
