/*
 * Proxies a CAD view across the remote boundary. Each public async method opens a call under its
 * own method id, writes any arguments and decodes the reply. Its matching static On handler is
 * bound to the same id in Configure: it decodes the arguments, calls the real view and encodes the
 * result. Arrays travel as an Int32 count followed by that many entries, and enums travel as Int32
 * values. The document and the name are sent once, when the proxy is created.
 */
using Eltador.Cad.Views;
using Eltador.Remote;
using System.Threading.Tasks;

namespace Eltador.Cad.Remote
{
    public class RemoteCadView : RemoteProxy<ICadView>, ICadView
    {
        /// <summary>
        /// Received as a reference through the initialization factory and fixed after that.
        /// </summary>
        public required Documents.ICadDocument Document { get; init; }

        /// <summary>
        /// Assigning this changes only the local value; in this class, a name reaches the remote
        /// view only through SetAsync.
        /// </summary>
        public required string Name { get; set; }

        public async Task<ViewProperty[]> GetLockedPropertiesAsync()
        {
            using var call = InitializeMethodCall(MethodIds.Cad_View_GetLockedProperties);

            var response = await call.CallAsync();

            // The count comes first, as written by OnGetLockedPropertiesAsync; a count of zero
            // yields an empty array.
            var propertiesCount = response.ReadInt32();
            var lockedProperties = new ViewProperty[propertiesCount];
            for (var i = 0; i < propertiesCount; i++)
            {
                // An explicit enum cast does not validate, so a number the enum does not define
                // passes through unchanged.
                lockedProperties[i] = (ViewProperty)response.ReadInt32();
            }

            return lockedProperties;
        }

        private static async Task OnGetLockedPropertiesAsync(
            ICadView target, RemoteBinaryReader request, RemoteBinaryWriter response
        )
        {
            var lockedProperties = await target.GetLockedPropertiesAsync();

            // Count first, then one Int32 per property, which is what the loop in
            // GetLockedPropertiesAsync expects.
            response.Write(lockedProperties.Length);
            foreach (var property in lockedProperties)
            {
                response.Write((int)property);
            }
        }

        public async Task<(ViewProperty Property, ViewPropertySetResult Result)[]> SetAsync(
            ViewProperties viewProperties
        )
        {
            using var call = InitializeMethodCall(MethodIds.Cad_View_Set);

            // A null name is sent as a single false flag with no string after it, so the handler
            // can tell an absent name from a present one.
            var hasName = viewProperties.Name != null;
            call.Request.Write(hasName);
            if (hasName)
            {
                call.Request.Write(viewProperties.Name);
            }

            // Camera and sun position are written with no presence flag, so OnSetAsync reads them
            // unconditionally.
            call.Request.Write(viewProperties.Camera);
            call.Request.Write(viewProperties.SunPosition);

            var response = await call.CallAsync();

            // Each entry is two Int32 values, property then result; for example, a count of 2 is
            // followed by four integers.
            var resultsCount = response.ReadInt32();
            var results = new (ViewProperty, ViewPropertySetResult)[resultsCount];
            for (var i = 0; i < resultsCount; i++)
            {
                var property = (ViewProperty)response.ReadInt32();
                var result = (ViewPropertySetResult)response.ReadInt32();
                results[i] = (property, result);
            }

            return results;
        }

        private static async Task OnSetAsync(
            ICadView target, RemoteBinaryReader request, RemoteBinaryWriter response
        )
        {
            // Mirrors the flag from SetAsync: false means no string follows and the name stays
            // null.
            var name = request.ReadBoolean() ? request.ReadString() : null;
            var camera = request.ReadCamera();
            var sunPosition = request.ReadSunPosition();

            var viewProperties = new ViewProperties
            {
                Name = name,
                Camera = camera,
                SunPosition = sunPosition,
            };
            var results = await target.SetAsync(viewProperties);

            // The count goes before the pairs so that SetAsync can size its array before it reads
            // them.
            response.Write(results.Length);
            foreach (var (property, result) in results)
            {
                response.Write((int)property);
                response.Write((int)result);
            }
        }

        public async Task<Camera> GetCameraAsync()
        {
            using var call = InitializeMethodCall(MethodIds.Cad_View_GetCamera);

            var response = await call.CallAsync();

            return response.ReadCamera();
        }

        private static async Task OnGetCameraAsync(
            ICadView target, RemoteBinaryReader request, RemoteBinaryWriter response
        )
        {
            var camera = await target.GetCameraAsync();

            response.Write(camera);
        }

        public async Task<SunPosition> GetSunPositionAsync()
        {
            using var call = InitializeMethodCall(MethodIds.Cad_View_GetSunPosition);

            var response = await call.CallAsync();

            return response.ReadSunPosition();
        }

        private static async Task OnGetSunPositionAsync(
            ICadView target, RemoteBinaryReader request, RemoteBinaryWriter response
        )
        {
            var sunPosition = await target.GetSunPositionAsync();

            response.Write(sunPosition);
        }

        public async Task<ViewSectionPlanes> GetViewSectionPlanesAsync()
        {
            using var call = InitializeMethodCall(MethodIds.Cad_View_GetViewSectionPlanes);

            var response = await call.CallAsync();

            return response.ReadViewSectionPlanes();
        }
        private static async Task OnGetViewSectionPlanesAsync(
            ICadView target, RemoteBinaryReader request, RemoteBinaryWriter response
        )
        {
            var viewSectionPlanes = await target.GetViewSectionPlanesAsync();

            response.Write(viewSectionPlanes);
        }

        public async Task<FlatWorld.IFlatWorldHandle> ExportWorldAsync(IExportProgress exportProgress)
        {
            using var call = InitializeMethodCall(MethodIds.Cad_View_ExportWorld);

            // The progress object goes by reference rather than by value, and the flat world
            // handle comes back as a reference that is read asynchronously.
            call.Request.WriteReference(exportProgress);

            var response = await call.CallAsync();

            return await response.ReadReferenceAsync<FlatWorld.IFlatWorldHandle>();
        }

        private static async Task OnExportWorldAsync(
            ICadView target, RemoteBinaryReader request, RemoteBinaryWriter response
        )
        {
            // Resolves the progress reference before calling the view, then returns the resulting
            // handle as a reference in turn.
            var exportProgress = await request.ReadReferenceAsync<IExportProgress>();
            var flatWorld = await target.ExportWorldAsync(exportProgress);
            response.WriteReference(flatWorld);
        }

        public static void Configure(IRemoteLogicConfigurator logic)
        {
            logic.DefineType<ICadView, RemoteCadView>()
                .Factory(MethodIds.Cad_View_Initialize,
                    (request, target) =>
                    {
                        // The initialization payload is the document reference followed by the
                        // name; the reading lambda below must consume them in that order.
                        request.WriteReference(target.Document);
                        request.Write(target.Name);
                    },
                    async response =>
                    {
                        var document = await response.ReadReferenceAsync<Documents.ICadDocument>();
                        var name = response.ReadString();

                        // Both properties are required, so the object initializer must set each of
                        // them to build the proxy.
                        return new RemoteCadView
                        {
                            Document = document,
                            Name = name,
                        };
                    }
                )
                .Method(MethodIds.Cad_View_GetLockedProperties, OnGetLockedPropertiesAsync)
                .Method(MethodIds.Cad_View_Set, OnSetAsync)
                .Method(MethodIds.Cad_View_GetCamera, OnGetCameraAsync)
                .Method(MethodIds.Cad_View_GetSunPosition, OnGetSunPositionAsync)
                .Method(MethodIds.Cad_View_GetViewSectionPlanes, OnGetViewSectionPlanesAsync)
                .Method(MethodIds.Cad_View_ExportWorld, OnExportWorldAsync)
                ;
        }
    }
}
