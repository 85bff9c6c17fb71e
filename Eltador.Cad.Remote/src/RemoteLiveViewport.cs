/*
 * Forwards ILiveViewport calls across a remote boundary and dispatches them back to a real
 * viewport on the receiving side. Each public method opens a call tagged with its method ID,
 * writes its arguments into the request, awaits the call and, for StartExport and
 * CaptureCurrentViewport, reads a result from the response. Each private static On handler reads
 * the same fields in the same order, invokes the target and writes any result. Configure binds
 * every method ID to its handler, so a proxy method's write order and its handler's read order
 * must stay matched.
 */
#pragma warning disable

using System;
using System.Diagnostics.CodeAnalysis;
using GlmSharp;
using Eltador.Cad.Remote;
using System.Threading.Tasks;
using Eltador.Cad.Views;
using Eltador.Cad.RenderingSync;
using Eltador.Remote;
using Eltador.Cad.FlatWorld;

namespace Eltador.Cad.Remote
{
    public class RemoteLiveViewport : RemoteProxy<ILiveViewport>, ILiveViewport
    {
        /// <summary>
        /// Writes the viewport context, then the four parts of content (world, camera, sun
        /// position, section planes), and then forceUpdate last, which defaults to true.
        /// OnInitializeContextAsync reads them back in exactly this order.
        /// </summary>
        public async Task InitializeContextAsync (ViewportContext context, ViewContent content, bool forceUpdate = true)
        {
            // The using block disposes the call after the await finishes, and also when CallAsync
            // throws.
            using (var call = this.InitializeMethodCall (MethodIds.Cad_LiveViewport_InitializeContext)) {
                call.Request.Write (context);
                // World is sent with WriteReference and read back with ReadReferenceAsync. The
                // other content fields use typed Write and Read pairs.
                call.Request.WriteReference(content.World);
                call.Request.Write(content.Camera);
                call.Request.Write(content.SunPosition);
                call.Request.Write(content.GlobalSectionPlanes);
                call.Request.Write (forceUpdate);
                await call.CallAsync ();
            }
        }

        /// <summary>
        /// Rebuilds a ViewContent from the separately read fields before passing it to the target,
        /// so the target gets one object just as the proxy caller passed it.
        /// </summary>
        private static async Task OnInitializeContextAsync (ILiveViewport target, RemoteBinaryReader request, RemoteBinaryWriter response)
        {
            var context = await request.ReadViewportContextAsync ();
            var world = await request.ReadReferenceAsync<IFlatWorldHandle>();
            var camera = request.ReadCamera();
            var sunPosition = request.ReadSunPosition();
            var globalSectionPlanes = request.ReadGlobalSectionPlanes();
            var content = new ViewContent {
                World = world,
                Camera = camera,
                SunPosition = sunPosition,
                GlobalSectionPlanes = globalSectionPlanes
            };
            // forceUpdate is read only after all content fields because the proxy writes it last.
            // Reading it earlier would take a byte of the context or camera data instead.
            var forceUpdate = request.ReadBoolean ();
            await target.InitializeContextAsync (context, content, forceUpdate);
        }

        /// <summary>
        /// Both awaits use ConfigureAwait(false). The first yields the response reader, and the
        /// second reads an IExportProgress reference from it. That reference is the one
        /// OnStartExportAsync wrote.
        /// </summary>
        public async Task<IExportProgress> StartExportAsync ()
        {
            using (var call = this.InitializeMethodCall (MethodIds.Cad_LiveViewport_StartExport)) {
                return await (await call.CallAsync ().ConfigureAwait (false)).ReadReferenceAsync<IExportProgress> ().ConfigureAwait (false);
            }
        }

        private static async Task OnStartExportAsync (ILiveViewport target, RemoteBinaryReader request, RemoteBinaryWriter response)
        {
            var result = await target.StartExportAsync ();
            // Written as a reference, which pairs with ReadReferenceAsync in StartExportAsync. The
            // caller therefore receives a remote export progress object.
            response.WriteReference (result);
        }

        /// <summary>
        /// Sends only the world reference. The handler resolves it with ReadReferenceAsync before
        /// calling the target.
        /// </summary>
        public async Task SetWorldAsync (IFlatWorldHandle world)
        {
            using (var call = this.InitializeMethodCall (MethodIds.Cad_LiveViewport_SetWorld)) {
                call.Request.WriteReference(world);
                await call.CallAsync ();
            }
        }

        private static async Task OnSetWorldAsync (ILiveViewport target, RemoteBinaryReader request, RemoteBinaryWriter response)
        {
            var world = await request.ReadReferenceAsync<IFlatWorldHandle>();
            await target.SetWorldAsync (world);
        }

        /// <summary>
        /// Carries no arguments, so the request holds only the method ID and the handler reads
        /// nothing before calling the target.
        /// </summary>
        public async Task FinishExportAsync ()
        {
            using (var call = this.InitializeMethodCall (MethodIds.Cad_LiveViewport_FinishExport)) {
                await call.CallAsync ();
            }
        }

        /// <summary>
        /// Ends the export begun through StartExportAsync on the target. The handler writes no
        /// response data.
        /// </summary>
        private static async Task OnFinishExportAsync (ILiveViewport target, RemoteBinaryReader request, RemoteBinaryWriter response)
        {
            await target.FinishExportAsync ();
        }

        /// <summary>
        /// The camera alone is written. OnSetCameraAsync reads it with the matching ReadCamera.
        /// </summary>
        public async Task SetCameraAsync (Camera camera)
        {
            using (var call = this.InitializeMethodCall (MethodIds.Cad_LiveViewport_SetCamera)) {
                call.Request.Write(camera);
                await call.CallAsync ();
            }
        }

        private static async Task OnSetCameraAsync (ILiveViewport target, RemoteBinaryReader request, RemoteBinaryWriter response)
        {
            var camera = request.ReadCamera();
            await target.SetCameraAsync (camera);
        }

        /// <summary>
        /// A single boolean travels in the request. OnSetCameraSyncStateAsync reads it with
        /// ReadBoolean and passes it unchanged to the target.
        /// </summary>
        public async Task SetCameraSyncStateAsync (bool isActive)
        {
            using (var call = this.InitializeMethodCall (MethodIds.Cad_LiveViewport_SetCameraSyncState)) {
                call.Request.Write (isActive);
                await call.CallAsync ();
            }
        }

        private static async Task OnSetCameraSyncStateAsync (ILiveViewport target, RemoteBinaryReader request, RemoteBinaryWriter response)
        {
            var isActive = request.ReadBoolean ();
            await target.SetCameraSyncStateAsync (isActive);
        }

        /// <summary>
        /// Sends the sun position alone. The handler reads it with ReadSunPosition.
        /// </summary>
        public async Task SetSunPositionAsync (SunPosition sunPosition)
        {
            using (var call = this.InitializeMethodCall (MethodIds.Cad_LiveViewport_SetSunPosition)) {
                call.Request.Write(sunPosition);
                await call.CallAsync ();
            }
        }

        private static async Task OnSetSunPositionAsync (ILiveViewport target, RemoteBinaryReader request, RemoteBinaryWriter response)
        {
            var sunPosition = request.ReadSunPosition();
            await target.SetSunPositionAsync (sunPosition);
        }

        /// <summary>
        /// Sends the section planes alone. The handler reads them with ReadGlobalSectionPlanes.
        /// </summary>
        public async Task SetGlobalSectionPlanesAsync (GlobalSectionPlanes globalSectionPlanes)
        {
            using (var call = this.InitializeMethodCall (MethodIds.Cad_LiveViewport_SetGlobalSectionPlanes)) {
                call.Request.Write(globalSectionPlanes);
                await call.CallAsync ();
            }
        }

        private static async Task OnSetGlobalSectionPlanesAsync (ILiveViewport target, RemoteBinaryReader request, RemoteBinaryWriter response)
        {
            var globalSectionPlanes = request.ReadGlobalSectionPlanes();
            await target.SetGlobalSectionPlanesAsync (globalSectionPlanes);
        }

        /// <summary>
        /// Width is written before height, and the handler reads two Int32 values in the same
        /// order. For 1920 by 1080 the stream holds 1920 then 1080. Reversing only one side would
        /// make the target see 1080 by 1920.
        /// </summary>
        public async Task SetViewportResolutionAsync (int pixelWidth, int pixelHeight)
        {
            using (var call = this.InitializeMethodCall (MethodIds.Cad_LiveViewport_SetViewportResolution)) {
                call.Request.Write (pixelWidth);
                call.Request.Write (pixelHeight);
                await call.CallAsync ();
            }
        }

        private static async Task OnSetViewportResolutionAsync (ILiveViewport target, RemoteBinaryReader request, RemoteBinaryWriter response)
        {
            var pixelWidth = request.ReadInt32 ();
            var pixelHeight = request.ReadInt32 ();
            await target.SetViewportResolutionAsync (pixelWidth, pixelHeight);
        }

        /// <summary>
        /// Awaits the call and then decodes a ViewportSnapshot from the response with
        /// ReadViewportSnapshotAsync. It pairs with response.Write in
        /// OnCaptureCurrentViewportAsync.
        /// </summary>
        public async Task<ViewportSnapshot> CaptureCurrentViewportAsync ()
        {
            using (var call = this.InitializeMethodCall (MethodIds.Cad_LiveViewport_CaptureCurrentViewport)) {
                return await (await call.CallAsync ().ConfigureAwait (false)).ReadViewportSnapshotAsync ().ConfigureAwait (false);
            }
        }

        private static async Task OnCaptureCurrentViewportAsync (ILiveViewport target, RemoteBinaryReader request, RemoteBinaryWriter response)
        {
            var result = await target.CaptureCurrentViewportAsync ();
            // The snapshot must be written in the format ReadViewportSnapshotAsync expects on the
            // calling side.
            response.Write (result);
        }

        /// <summary>
        /// dmat4 is GlmSharp's 4x4 double matrix. It is written whole and read back with ReadDmat4
        /// in the handler.
        /// </summary>
        public async Task SetBimTrackIssueTransformationAsync (dmat4 transformation)
        {
            using (var call = this.InitializeMethodCall (MethodIds.Cad_LiveViewport_SetBimTrackIssueTransformation)) {
                call.Request.Write (transformation);
                await call.CallAsync ();
            }
        }

        private static async Task OnSetBimTrackIssueTransformationAsync (ILiveViewport target, RemoteBinaryReader request, RemoteBinaryWriter response)
        {
            var transformation = request.ReadDmat4 ();
            await target.SetBimTrackIssueTransformationAsync (transformation);
        }

        /// <summary>
        /// A single flag is sent and read back with ReadBoolean before the target is called.
        /// </summary>
        public async Task SetAreLiveUpdatesRequestedAsync (bool areLiveUpdatesRequested)
        {
            using (var call = this.InitializeMethodCall (MethodIds.Cad_LiveViewport_SetAreLiveUpdatesRequested)) {
                call.Request.Write (areLiveUpdatesRequested);
                await call.CallAsync ();
            }
        }

        private static async Task OnSetAreLiveUpdatesRequestedAsync (ILiveViewport target, RemoteBinaryReader request, RemoteBinaryWriter response)
        {
            var areLiveUpdatesRequested = request.ReadBoolean ();
            await target.SetAreLiveUpdatesRequestedAsync (areLiveUpdatesRequested);
        }

        /// <summary>
        /// A single flag is sent and read back with ReadBoolean before the target is called.
        /// </summary>
        public async Task SetAreLiveUpdatesBlockedByCadAsync (bool areLiveUpdatesBlockedByCad)
        {
            using (var call = this.InitializeMethodCall (MethodIds.Cad_LiveViewport_SetAreLiveUpdatesBlockedByCad)) {
                call.Request.Write (areLiveUpdatesBlockedByCad);
                await call.CallAsync ();
            }
        }

        private static async Task OnSetAreLiveUpdatesBlockedByCadAsync (ILiveViewport target, RemoteBinaryReader request, RemoteBinaryWriter response)
        {
            var areLiveUpdatesBlockedByCad = request.ReadBoolean ();
            await target.SetAreLiveUpdatesBlockedByCadAsync (areLiveUpdatesBlockedByCad);
        }

        /// <summary>
        /// Registers the proxy type with a factory and binds all thirteen method IDs to their
        /// handlers. A new ILiveViewport member needs a proxy method, a handler and a Method entry
        /// that share one ID.
        /// </summary>
        public static void Configure (IRemoteLogicConfigurator logic)
        {
            logic.DefineType<ILiveViewport, RemoteLiveViewport>(true)
                .Factory ()
                .Method (MethodIds.Cad_LiveViewport_InitializeContext, OnInitializeContextAsync)
                .Method (MethodIds.Cad_LiveViewport_StartExport, OnStartExportAsync)
                .Method (MethodIds.Cad_LiveViewport_SetWorld, OnSetWorldAsync)
                .Method (MethodIds.Cad_LiveViewport_FinishExport, OnFinishExportAsync)
                .Method (MethodIds.Cad_LiveViewport_SetCamera, OnSetCameraAsync)
                .Method (MethodIds.Cad_LiveViewport_SetCameraSyncState, OnSetCameraSyncStateAsync)
                .Method (MethodIds.Cad_LiveViewport_SetSunPosition, OnSetSunPositionAsync)
                .Method (MethodIds.Cad_LiveViewport_SetGlobalSectionPlanes, OnSetGlobalSectionPlanesAsync)
                .Method (MethodIds.Cad_LiveViewport_SetViewportResolution, OnSetViewportResolutionAsync)
                .Method (MethodIds.Cad_LiveViewport_CaptureCurrentViewport, OnCaptureCurrentViewportAsync)
                .Method (MethodIds.Cad_LiveViewport_SetBimTrackIssueTransformation, OnSetBimTrackIssueTransformationAsync)
                .Method (MethodIds.Cad_LiveViewport_SetAreLiveUpdatesRequested, OnSetAreLiveUpdatesRequestedAsync)
                .Method (MethodIds.Cad_LiveViewport_SetAreLiveUpdatesBlockedByCad, OnSetAreLiveUpdatesBlockedByCadAsync);
        }
    }
}
