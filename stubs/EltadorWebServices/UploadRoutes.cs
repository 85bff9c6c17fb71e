// Stands in for the product's panorama and web standalone services: uploads are reserved, their bytes put to blob
// addresses (BlobRoutes), then finished; the stored uploads are listed, read, replaced and deleted.
// Panorama service (panorama/v1/):
//   POST account/panoramas/upload-target                      reserve an account panorama (signed in)
//   POST account/panoramas {AccountPanoramaMetaData}           finish it once its image is stored
//   POST account/panoramas/{id}/upload-target                  reserve new images for a held panorama
//   PUT  account/panoramas/{id} {AccountPanoramaReplaceRequest} take the new images and values
//   GET  account/panoramas[/{id}], DELETE account/panoramas/{id}   the user's own panoramas only
//   POST panoramas {LicenseId,UserId,IsStereo}                 anonymous upload: view key, view/delete links, upload url
//   GET  panoramas/{key}/delete?deletionGuid=                  the delete link: marks the upload deleted
//   POST panoramas/states [keys]                               state of each anonymous upload
// Older panorama service (legacy-panorama/): GET states?ids=a,b; POST test/panoramas {ViewId,IsDeleted} seeds one.
// Web standalone service (webstandalone/):
//   POST packages/upload-target; POST packages/associations/{id}?licenseId&userId&projectName&version;
//   GET packages/associations?licenseId&userId; DELETE packages/associations/{id}?licenseId&userId;
//   GET packages/{id}/metadata|location; POST packages/list/metadata [ids]
//   account/packages/: POST upload-target, POST {id} {AccountUploadPackageData}, GET, GET {id}, DELETE {id},
//   POST replace {SourceGuid,TargetGuid} (signed in, the user's own packages only)
//   GET view/{id} and panorama/view/{id}: the stored package or image.
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using static EltadorWebServices.StandInServer;

namespace EltadorWebServices;

public static class UploadRoutes
{
    public static void Map(WebApplication app, StandInStore store)
    {
        MapPanoramas(app, store);
        MapLegacyPanoramas(app, store);
        MapPackages(app, store);
    }

    /// <summary>
    /// The signed-in user of the request, or null.
    /// </summary>
    private static string User(HttpContext context, StandInStore store) =>
        IsAuthorized(context, store) ? store.Tokens[context.Request.Headers.Authorization.ToString()["Bearer ".Length..]] : null;

    private static string Root(HttpContext context) => $"{context.Request.Scheme}://{context.Request.Host}";

    private static JsonArray Array(IEnumerable<JsonNode> nodes) => new(nodes.ToArray());

    private static void MapPanoramas(WebApplication app, StandInStore store)
    {
        var reservations = store.Collection("panorama-reservations");
        var accountPanoramas = store.Collection("account-panoramas");
        var onlinePanoramas = store.Collection("online-panoramas");

        JsonObject Reserve(HttpContext context, Guid guid, string owner)
        {
            var key = Guid.NewGuid();
            reservations.Upsert(key, new JsonObject { ["Owner"] = owner, ["Target"] = guid.ToString() });
            return new JsonObject
            {
                ["Guid"] = guid.ToString(),
                ["ImageUploadUrl"] = BlobUrl(context, $"panoramas/{key}/image"),
                ["ThumbnailUploadUrl"] = BlobUrl(context, $"panoramas/{key}/thumbnail")
            };
        }

        // The reservation for this panorama whose image was put, or null.
        Guid? StoredUpload(Guid guid, string owner) =>
            reservations.All().Where(r => r["Owner"]?.ToString() == owner && ToGuid(r["Target"]) == guid)
                .Select(r => ToGuid(r["Guid"]))
                .Cast<Guid?>()
                .LastOrDefault(key => store.Blobs.ContainsKey($"panoramas/{key}/image"));

        JsonObject Owned(Guid id, string user)
        {
            var panorama = accountPanoramas.Get(id);
            return panorama != null && panorama["Owner"]?.ToString() == user ? panorama : null;
        }

        JsonObject Response(HttpContext context, JsonObject panorama)
        {
            var key = panorama["ImageKey"]?.ToString();
            panorama["ImageDownloadUrl"] = BlobUrl(context, $"panoramas/{key}/image");
            panorama["ThumbnailDownloadUrl"] = BlobUrl(context, $"panoramas/{key}/thumbnail");
            panorama.Remove("Owner");
            panorama.Remove("ImageKey");
            return panorama;
        }

        void SetValues(JsonObject panorama, JsonNode values, Guid imageKey)
        {
            foreach (var name in new[] { "UserId", "ProjectName", "IsStereo", "Width", "Height", "Camera" })
            {
                panorama[name] = values[name]?.DeepClone();
            }

            panorama["ImageKey"] = imageKey.ToString();
            reservations.Remove(imageKey);
        }

        app.MapPost("panorama/v1/account/panoramas/upload-target", (HttpContext context) =>
            User(context, store) is { } user ? Json(Reserve(context, Guid.NewGuid(), user)) : Results.Unauthorized());

        app.MapPost("panorama/v1/account/panoramas", Handler(async context =>
        {
            if (User(context, store) is not { } user)
            {
                return Results.Unauthorized();
            }

            var metaData = await ReadJsonAsync(context.Request);
            var guid = ToGuid(metaData["PanoramaGuid"]);
            if (StoredUpload(guid, user) is not { } imageKey || accountPanoramas.Get(guid) != null)
            {
                return Results.Conflict("No stored image was reserved for this panorama.");
            }

            var panorama = new JsonObject
            {
                ["AccountViewGuid"] = guid.ToString(),
                ["PanoramaGuid"] = guid.ToString(),
                ["Owner"] = user,
                ["Title"] = metaData["Title"]?.DeepClone(),
                ["IsTrial"] = string.IsNullOrEmpty(metaData["LicenseId"]?.ToString()),
                ["CreatedAt"] = DateTime.UtcNow,
                ["ViewLink"] = $"{Root(context)}/panorama/view/{guid}"
            };
            SetValues(panorama, metaData, imageKey);
            return Json(Response(context, accountPanoramas.Upsert(guid, panorama)));
        }));

        app.MapPost("panorama/v1/account/panoramas/{id:guid}/upload-target", (Guid id, HttpContext context) =>
        {
            if (User(context, store) is not { } user)
            {
                return Results.Unauthorized();
            }

            return Owned(id, user) == null ? Results.NotFound() : Json(Reserve(context, id, user));
        });

        app.MapPut("panorama/v1/account/panoramas/{id:guid}", async (Guid id, HttpContext context) =>
        {
            if (User(context, store) is not { } user)
            {
                return Results.Unauthorized();
            }

            var panorama = Owned(id, user);
            if (panorama == null)
            {
                return Results.NotFound();
            }

            if (StoredUpload(id, user) is not { } imageKey)
            {
                return Results.Conflict("No stored image was reserved for this panorama.");
            }

            SetValues(panorama, await ReadJsonAsync(context.Request), imageKey);
            return Json(Response(context, accountPanoramas.Upsert(id, panorama)));
        });

        app.MapGet("panorama/v1/account/panoramas/{id:guid}", (Guid id, HttpContext context) =>
        {
            if (User(context, store) is not { } user)
            {
                return Results.Unauthorized();
            }

            return Owned(id, user) is { } panorama ? Json(Response(context, panorama)) : Results.NotFound();
        });

        app.MapGet("panorama/v1/account/panoramas", (HttpContext context) =>
        {
            if (User(context, store) is not { } user)
            {
                return Results.Unauthorized();
            }

            return Json(Array(accountPanoramas.All().Where(p => p["Owner"]?.ToString() == user).Select(p => Response(context, p))));
        });

        app.MapDelete("panorama/v1/account/panoramas/{id:guid}", (Guid id, HttpContext context) =>
        {
            if (User(context, store) is not { } user)
            {
                return Results.Unauthorized();
            }

            if (Owned(id, user) is not { } panorama)
            {
                return Results.NotFound();
            }

            accountPanoramas.Remove(id);
            store.Blobs.TryRemove($"panoramas/{panorama["ImageKey"]}/image", out _);
            store.Blobs.TryRemove($"panoramas/{panorama["ImageKey"]}/thumbnail", out _);
            return Json(true);
        });

        app.MapPost("panorama/v1/panoramas", Handler(async context =>
        {
            var metaData = await ReadJsonAsync(context.Request);
            var viewKey = Guid.NewGuid();
            var deletionGuid = Guid.NewGuid();
            onlinePanoramas.Upsert(viewKey, new JsonObject
            {
                ["DeletionGuid"] = deletionGuid.ToString(),
                ["LicenseId"] = metaData?["LicenseId"]?.DeepClone(),
                ["UserId"] = metaData?["UserId"]?.DeepClone(),
                ["IsStereo"] = metaData?["IsStereo"]?.DeepClone(),
                ["IsDeleted"] = false
            });
            return Json(new JsonObject
            {
                ["ViewKey"] = viewKey.ToString(),
                ["ViewLink"] = $"{Root(context)}/panorama/view/{viewKey}",
                ["DeleteLink"] = $"{Root(context)}/panorama/v1/panoramas/{viewKey}/delete?deletionGuid={deletionGuid}",
                ["UploadUrl"] = BlobUrl(context, $"panoramas/{viewKey}/image")
            });
        }));

        app.MapGet("panorama/v1/panoramas/{key:guid}/delete", (Guid key, Guid deletionGuid) =>
        {
            var panorama = onlinePanoramas.Get(key);
            if (panorama == null || ToGuid(panorama["DeletionGuid"]) != deletionGuid)
            {
                return Results.NotFound();
            }

            onlinePanoramas.Upsert(key, new JsonObject { ["IsDeleted"] = true });
            store.Blobs.TryRemove($"panoramas/{key}/image", out _);
            return Results.Ok();
        });

        app.MapPost("panorama/v1/panoramas/states", Handler(async context =>
        {
            var keys = (await ReadJsonAsync(context.Request)).AsArray().Select(ToGuid);
            return Json(Array(keys.Select(key => onlinePanoramas.Get(key) is { } panorama
                ? new JsonObject
                {
                    ["ViewId"] = key.ToString(),
                    ["IsValid"] = store.Blobs.ContainsKey($"panoramas/{key}/image") || panorama["IsDeleted"]!.GetValue<bool>(),
                    ["IsDeleted"] = panorama["IsDeleted"]!.DeepClone(),
                    ["IsTrial"] = string.IsNullOrEmpty(panorama["LicenseId"]?.ToString())
                }
                : new JsonObject { ["ViewId"] = key.ToString(), ["IsValid"] = false })));
        }));

        app.MapGet("panorama/view/{id:guid}", (Guid id) =>
        {
            var key = accountPanoramas.Get(id)?["ImageKey"]?.ToString() ?? id.ToString();
            return store.Blobs.TryGetValue($"panoramas/{key}/image", out var image) ? Results.Bytes(image, "image/jpeg") : Results.NotFound();
        });
    }

    private static void MapLegacyPanoramas(WebApplication app, StandInStore store)
    {
        // The older service names its panoramas by free text ids; the collection is keyed by a hash of the id.
        var legacyPanoramas = store.Collection("legacy-panoramas");
        Guid Key(string viewId) => new(MD5.HashData(Encoding.UTF8.GetBytes(viewId)));

        app.MapPost("legacy-panorama/test/panoramas", Handler(async context =>
        {
            var panorama = (JsonObject)await ReadJsonAsync(context.Request);
            legacyPanoramas.Upsert(Key(panorama["ViewId"].ToString()), panorama);
            return Results.NoContent();
        }));

        app.MapGet("legacy-panorama/states", (string ids) =>
            Json(Array(ids.Split(',').Select(Uri.UnescapeDataString).Select(id => legacyPanoramas.Get(Key(id)) is { } panorama
                ? new JsonObject { ["ViewId"] = id, ["IsValid"] = true, ["IsDeleted"] = panorama["IsDeleted"]?.DeepClone() ?? false }
                : new JsonObject { ["ViewId"] = id, ["IsValid"] = false }))));
    }

    private static void MapPackages(WebApplication app, StandInStore store)
    {
        var targets = store.Collection("package-targets");
        var packages = store.Collection("packages");

        JsonObject Target(HttpContext context, string owner)
        {
            var id = Guid.NewGuid();
            targets.Upsert(id, new JsonObject { ["Owner"] = owner });
            return new JsonObject { ["Id"] = id.ToString(), ["UploadUrl"] = BlobUrl(context, $"packages/{id}") };
        }

        // Creates the package from a reserved target whose bytes were put; null when there is none.
        JsonObject Create(HttpContext context, Guid id, string owner, JsonObject values)
        {
            if (targets.Get(id)?["Owner"]?.ToString() != owner || !store.Blobs.ContainsKey($"packages/{id}"))
            {
                return null;
            }

            targets.Remove(id);
            values["Id"] = id.ToString();
            values["CreateTime"] = DateTime.UtcNow;
            values["ViewLink"] = $"{Root(context)}/webstandalone/view/{id}";
            return Details(packages.Upsert(id, values));
        }

        JsonObject Details(JsonObject package)
        {
            foreach (var name in new[] { "Guid", "Account", "LicenseId", "UserId" })
            {
                package.Remove(name);
            }

            return package;
        }

        bool OwnedBy(JsonObject package, string licenseId, string userId) =>
            package != null && package["Account"] == null && package["LicenseId"]?.ToString() == (licenseId ?? string.Empty) &&
            package["UserId"]?.ToString() == (userId ?? string.Empty);

        JsonObject AccountPackage(Guid id, string user)
        {
            var package = packages.Get(id);
            return package != null && package["Account"]?.ToString() == user ? package : null;
        }

        void Delete(Guid id)
        {
            packages.Remove(id);
            store.Blobs.TryRemove($"packages/{id}", out _);
        }

        app.MapPost("webstandalone/packages/upload-target", (HttpContext context) => Json(Target(context, string.Empty)));

        app.MapPost("webstandalone/packages/associations/{id:guid}", (Guid id, HttpContext context, string licenseId = null, string userId = null, string projectName = null, string version = null) =>
        {
            var package = Create(context, id, string.Empty, new JsonObject
            {
                ["LicenseId"] = licenseId ?? string.Empty,
                ["UserId"] = userId ?? string.Empty,
                ["ProjectName"] = projectName,
                ["EltadorVersion"] = version
            });
            return package == null ? Results.Conflict("No package was put to this target.") : Json(package);
        });

        app.MapGet("webstandalone/packages/associations", (string licenseId = null, string userId = null) =>
            Json(Array(packages.All().Where(p => OwnedBy(p, licenseId, userId)).Select(p => (JsonNode)p["Id"]!.DeepClone()))));

        app.MapDelete("webstandalone/packages/associations/{id:guid}", (Guid id, string licenseId = null, string userId = null) =>
        {
            if (!OwnedBy(packages.Get(id), licenseId, userId))
            {
                return Results.NotFound();
            }

            Delete(id);
            return Results.Ok();
        });

        app.MapGet("webstandalone/packages/{id:guid}/metadata", (Guid id) =>
            packages.Get(id) is { } package ? Json(Details(package)) : Results.NotFound());

        app.MapGet("webstandalone/packages/{id:guid}/location", (Guid id) =>
            packages.Get(id) is { } package ? Json(package["ViewLink"]!.DeepClone()) : Results.NotFound());

        app.MapPost("webstandalone/packages/list/metadata", Handler(async context =>
        {
            var ids = (await ReadJsonAsync(context.Request)).AsArray().Select(ToGuid);
            return Json(Array(ids.Select(packages.Get).Where(p => p != null).Select(Details)));
        }));

        app.MapPost("webstandalone/account/packages/upload-target", (HttpContext context) =>
            User(context, store) is { } user ? Json(Target(context, user)) : Results.Unauthorized());

        app.MapPost("webstandalone/account/packages/replace", Handler(async context =>
        {
            if (User(context, store) is not { } user)
            {
                return Results.Unauthorized();
            }

            var request = await ReadJsonAsync(context.Request);
            var sourceId = ToGuid(request["SourceGuid"]);
            var targetId = ToGuid(request["TargetGuid"]);
            var source = AccountPackage(sourceId, user);
            if (source == null || AccountPackage(targetId, user) == null || sourceId == targetId)
            {
                return Results.NotFound();
            }

            // The target keeps its id and view link and takes the source's content; the source goes.
            store.Blobs[$"packages/{targetId}"] = store.Blobs[$"packages/{sourceId}"];
            var target = packages.Upsert(targetId, new JsonObject
            {
                ["ProjectName"] = source["ProjectName"]?.DeepClone(),
                ["EltadorVersion"] = source["EltadorVersion"]?.DeepClone(),
                ["Title"] = source["Title"]?.DeepClone(),
                ["CreateTime"] = source["CreateTime"]?.DeepClone()
            });
            Delete(sourceId);
            return Json(Details(target));
        }));

        // A package uploaded under a licence (its project guid and the licence user) moves into the account.
        app.MapPost("webstandalone/account/packages/migrate", Handler(async context =>
        {
            if (User(context, store) is not { } user)
            {
                return Results.Unauthorized();
            }

            var request = await ReadJsonAsync(context.Request);
            var id = ToGuid(request["ProjectGuid"]);
            var package = packages.Get(id);
            if (package == null || package["Account"] != null || package["UserId"]?.ToString() != request["UserId"]?.ToString())
            {
                return Results.NotFound();
            }

            return Json(Details(packages.Upsert(id, new JsonObject { ["Account"] = user })));
        }));

        app.MapPost("webstandalone/account/packages/{id:guid}", async (Guid id, HttpContext context) =>
        {
            if (User(context, store) is not { } user)
            {
                return Results.Unauthorized();
            }

            var data = (JsonObject)await ReadJsonAsync(context.Request) ?? new JsonObject();
            data["Account"] = user;
            var package = Create(context, id, user, data);
            return package == null ? Results.Conflict("No package was put to this target.") : Json(package);
        });

        app.MapGet("webstandalone/account/packages", (HttpContext context) =>
            User(context, store) is { } user
                ? Json(Array(packages.All().Where(p => p["Account"]?.ToString() == user).Select(Details)))
                : Results.Unauthorized());

        app.MapGet("webstandalone/account/packages/{id:guid}", (Guid id, HttpContext context) =>
        {
            if (User(context, store) is not { } user)
            {
                return Results.Unauthorized();
            }

            return AccountPackage(id, user) is { } package ? Json(Details(package)) : Results.NotFound();
        });

        app.MapDelete("webstandalone/account/packages/{id:guid}", (Guid id, HttpContext context) =>
        {
            if (User(context, store) is not { } user)
            {
                return Results.Unauthorized();
            }

            if (AccountPackage(id, user) == null)
            {
                return Results.NotFound();
            }

            Delete(id);
            return Results.Ok();
        });

        app.MapGet("webstandalone/view/{id:guid}", (Guid id) =>
            packages.Get(id) != null && store.Blobs.TryGetValue($"packages/{id}", out var data)
                ? Results.Bytes(data, "application/gzip")
                : Results.NotFound());
    }
}
