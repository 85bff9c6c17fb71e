// Stands in for the product's licence server, which always refuses: no licence, seat, session, activation or key
// conversion is ever granted, and no reply is signed (the client's signature check refuses every reply it gets here).
//   POST license/v1/{operation}   200, the operation's reply with a refusal: LicenseStatus {OccupiesSeat false,
//                                 FeatureSet Empty, Error InvalidKey}; for ConvertCryptoLicenseKey {LicenseError InvalidKey}
//   GET  license/v1/Ping          200 "REFUSED" (the connection test takes only "OK" for success)
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using static EltadorWebServices.StandInServer;

namespace EltadorWebServices;

public static class LicenseRoutes
{
    public const string Refusal = "InvalidKey";

    public static void Map(WebApplication app, StandInStore store)
    {
        app.MapGet("license/v1/Ping", () => Results.Text("REFUSED"));

        app.MapPost("license/v1/{operation}", (string operation) => operation == "ConvertCryptoLicenseKey"
            ? Json(new JsonObject { ["LicenseError"] = Refusal, ["LicenseKey"] = null })
            : Json(new JsonObject
            {
                ["LicenseStatus"] = new JsonObject
                {
                    ["OccupiesSeat"] = false,
                    ["UsedSeatsCount"] = 0,
                    ["FeatureSet"] = "Empty",
                    ["Error"] = Refusal
                }
            }));
    }
}
