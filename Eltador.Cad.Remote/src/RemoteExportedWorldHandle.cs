/*
 * Fetches an exported world across the remote connection and keeps it, asking the other side for
 * only a diff when a previously fetched world from the same serializer can serve as the base.
 * GetWorldAsync is the requesting half. OnGetWorldAsync, registered by Configure, is the answering
 * half that chooses between a full payload and a diff payload. Each handle stores its decoded
 * world together with the deserializer that produced it, so that a later handle can apply a diff
 * on top of that world.
 */
using System.Threading.Tasks;
using Eltador.Cad.ExportedWorld;
using Eltador.Remote;

namespace Eltador.Cad.Remote
{
    public class RemoteExportedWorldHandle : RemoteProxy<IExportedWorldHandle>, IExportedWorldHandle
    {
        /// <summary>
        /// Set after every successful fetch. Once set, later calls return it without any remote
        /// call.
        /// </summary>
        private CachedExport? _cachedResult;

        public async Task<ExportedWorld.ExportedWorld> GetWorldAsync(IExportedWorldHandle baseWorldHandle)
        {
            if (_cachedResult is { } cachedResult)
            {
                return cachedResult.World;
            }

            // A null base, a non-remote base, or a remote base that has not fetched yet all fall
            // through to the full-world request below.
            if (baseWorldHandle is RemoteExportedWorldHandle remoteBaseWorldHandle)
            {
                if (remoteBaseWorldHandle._cachedResult is { } baseWorldCachedResult)
                {
                    // In case we've already cached a remote ExportedWorld, just read a diff from the last one.
                    using var diffCall = InitializeMethodCall(MethodIds.Cad_ExportedWorld_GetWorld);
                    diffCall.Request.WriteReference(baseWorldHandle);
                    var reader = await diffCall.CallAsync();

                    // The flag is only present on the wire when a non-null base reference was
                    // sent, because the server writes it in both of its non-null branches.
                    bool isFullWorld = reader.ReadBoolean();
                    if (isFullWorld)
                    {
                        // In case something went wrong we can just read the entire world.
                        var deserializer = new ExportedWorldDeserializer();
                        var world = await deserializer.ReadFullWorldAsync(reader);
                        _cachedResult = new CachedExport { World = world, Deserializer = deserializer };
                        return world;
                    }
                    else
                    {
                        // The diff is applied by the base's deserializer, so the new cache entry
                        // shares that deserializer instance with the base handle's cache.
                        var world = await baseWorldCachedResult.Deserializer.ReadDiffWorldAsync(reader, baseWorldCachedResult.World);
                        _cachedResult = new CachedExport { World = world, Deserializer = baseWorldCachedResult.Deserializer };
                        return world;
                    }
                }
            }

            {
                using var fullCall = InitializeMethodCall(MethodIds.Cad_ExportedWorld_GetWorld);
                // A null base makes the server write the full world with no leading flag, so the
                // reader goes straight to ReadFullWorldAsync.
                fullCall.Request.WriteReference((IExportedWorldHandle?)null);
                var reader = await fullCall.CallAsync();

                var deserializer = new ExportedWorldDeserializer();
                var world = await deserializer.ReadFullWorldAsync(reader);
                _cachedResult = new CachedExport { World = world, Deserializer = deserializer };
                return world;
            }
        }

        private static async Task OnGetWorldAsync(IExportedWorldHandle target, RemoteBinaryReader request, RemoteBinaryWriter response)
        {
            var self = (ExportedWorldHandle)target;

            // On this side the reference resolves to the local ExportedWorldHandle, whose
            // Serializer and World are needed below. The cast throws for any other implementation.
            var baseWorldHandle = (ExportedWorldHandle?)await request.ReadReferenceAsync<IExportedWorldHandle>();
            if (baseWorldHandle == null)
            {
                self.Serializer.WriteFullWorld(response, self.World);
            }
            else if (self.Serializer != baseWorldHandle.Serializer)
            {
                // With different serializer instances the base world cannot seed a diff. The full
                // world is sent, flagged true, and the client decodes it with a fresh
                // deserializer.
                response.Write(true);
                self.Serializer.WriteFullWorld(response, self.World);
            }
            else
            {
                // With the same serializer, false is followed by the changes of self.World
                // relative to the base world. The client applies them with the base handle's
                // deserializer.
                response.Write(false);
                self.Serializer.WriteDiffWorld(response, self.World, baseWorldHandle.World);
            }
        }

        public static void Configure(IRemoteLogicConfigurator logic)
        {
            logic.DefineType<IExportedWorldHandle, RemoteExportedWorldHandle>()
               .Factory()
               .Method(MethodIds.Cad_ExportedWorld_GetWorld, OnGetWorldAsync);
        }

        /// <summary>
        /// Pairs a decoded world with the deserializer that decoded it, because ReadDiffWorldAsync
        /// is called on the base world's deserializer.
        /// </summary>
        private class CachedExport
        {
            public ExportedWorld.ExportedWorld World { get; init; }

            public ExportedWorldDeserializer Deserializer { get; init; }
        }
    }
}
