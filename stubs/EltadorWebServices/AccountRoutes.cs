// Stands in for the product's account service: issues tokens to the users the tests seed.
//   POST test/users {"Username","Password"}          seeds (or replaces) a user
//   POST [{version}/]api/getToken {"Username","Password"}  200 {"Token"} for a known user and password, else 401
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using static EltadorWebServices.StandInServer;

namespace EltadorWebServices;

public static class AccountRoutes
{
    public static void Map(WebApplication app, StandInStore store)
    {
        app.MapPost("test/users", Handler(async context =>
        {
            var user = await ReadJsonAsync(context.Request);
            store.Users[user["Username"].ToString()] = user["Password"].ToString();
            return Results.NoContent();
        }));

        async Task<IResult> GetToken(HttpContext context)
        {
            var login = await ReadJsonAsync(context.Request);
            var username = login?["Username"]?.ToString() ?? string.Empty;
            if (!store.Users.TryGetValue(username, out var password) || password != login["Password"]?.ToString())
            {
                return Results.Unauthorized();
            }

            var token = Convert.ToHexString(Guid.NewGuid().ToByteArray());
            store.Tokens[token] = username;
            return Json(new JsonObject { ["Token"] = token });
        }

        app.MapPost("api/getToken", Handler(GetToken));
        app.MapPost("{version}/api/getToken", Handler(GetToken));
    }
}
