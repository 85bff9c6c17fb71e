/*
 * Forwards live-viewport updates between processes. Each public ILiveViewport method writes its
 * arguments into a remote call under a method id. The matching static On* handler, bound in
 * Configure, reads them back in the same order and forwards them to the target's LiveViewport,
 * returning any result through the response. Worlds travel as handle references, and
 * ReadWorldAsync on the receiving side fetches them relative to the last world that LiveSyncCall
 * received. Cancel marks the proxy inactive by clearing WorldSerializer, which makes
 * InitializeContextAsync and SetWorldAsync return without sending, while the other methods still
 * send.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Eltador.Cad.ExportedWorld;
using Eltador.Cad.RenderingSync;
using Eltador.Cad.Views;
using Eltador.Core.Diagnostics;
using Eltador.Remote;
using GlmSharp;

namespace Eltador.Cad.Remote
{
    // Note: This class should take care to be robust against exceptions when cleaning up (i.e., in OnFinishExportAsync) and at all other times. Other failures are less important since they'd only affect the "updates" and viewport behavior.
    public class RemoteLiveSyncCall : RemoteProxy<ILiveSyncCall>, ILiveSyncCall, ILiveViewport, IDisposable
    {
        /// <summary>
        /// Cancelled both by Cancel and by Dispose. This class never reads its token itself.
        /// </summary>
        public CancellationTokenSource CancellationTokenSource { get; } = new();

        /// <summary>
        /// Starts non-null and is only set to null by Cancel, and nothing sets it again. A
        /// cancelled proxy therefore stays inactive for its lifetime.
        /// </summary>
        public ExportedWorldSerializer? WorldSerializer { get; private set; } = new();

        #region ILiveSyncCall

        /// <summary>
        /// The proxy is its own viewport, so callers reaching LiveViewport on this side get the
        /// forwarding methods below.
        /// </summary>
        ILiveViewport ILiveSyncCall.LiveViewport => this;

        public void Cancel()
        {
            // For all practical purposes a canceled state is equal to a finished state from the perspective of the liveViewport. This is okay because
            // 1. `Cancel` is basically treated as a hint to the CAD plugin UI that it should shut down the process and stop sending live sync calls anyway.
            // 2. Proper cancellation would require us to propagate cancellation to all open connections which might be slow (and would again be considered by the UI as "frozen" at some point).
            // 3. The CAD UI thread potentially hangs infinitely waiting for the Abort invoke to complete.
            // So all we can do here is to proactively kill the "connection" from this working process side by:
            // 1. Setting the WorldSerializer to null, which is the flag the remaining liveViewport looks at to check whether the live viewport connection should still be considered "active"
            // 2. Canceling CancellationToken instance which would be useful (in theory) when waiting for the channel calls and invokes to complete.
            WorldSerializer = null;
            CancellationTokenSource.Cancel();
        }
        #endregion ILiveSyncCall

        #region ILiveViewport

        /// <summary>
        /// Sends the whole view state in one call so the other side can set up its viewport context
        /// before any single-field updates arrive.
        /// </summary>
        public async Task InitializeContextAsync(ViewportContext context, ViewContent content, bool forceUpdate = true)
        {
            // After Cancel this completes without error and without sending anything. Callers
            // cannot tell a skipped update from a delivered one.
            if (WorldSerializer is not { } worldSerializer) return;

            using var call = InitializeMethodCall(MethodIds.Cad_LiveSyncCall_InitializeContext);

            // The request layout is context, world reference, camera, sun position, section plane,
            // then forceUpdate. OnInitializeContextAsync reads in exactly this order, so both must
            // change together.
            call.Request.Write(context);
            // Uses the local copy captured by the pattern above, so a Cancel that clears the
            // property mid-call does not affect this write.
            worldSerializer.WriteWorldReference(call.Request, content.World);
            call.Request.Write(content.Camera);
            call.Request.Write(content.SunPosition);
            call.Request.Write(content.SectionPlane);
            call.Request.Write(forceUpdate);

            await call.CallAsync();
        }

        private static async Task OnInitializeContextAsync(ILiveSyncCall target, RemoteBinaryReader request, RemoteBinaryWriter response)
        {
            var context = await request.ReadViewportContextAsync();
            // The cast to LiveSyncCall gives access to the last received world, which is used as
            // the diff base. A target of another type throws InvalidCastException.
            var world = await ReadWorldAsync((LiveSyncCall)target, request);
            var camera = request.ReadCamera();
            var sunPosition = request.ReadSunPosition();
            var sectionPlane = request.ReadSectionPlane();
            // ReadWorldAsync returns null for a null reference. The ! only silences the
            // nullability warning, so in that case World is null here.
            var content = new ViewContent { World = world!, Camera = camera, SunPosition = sunPosition, SectionPlane = sectionPlane };
            // forceUpdate is last on the wire, so it is read after the content fields even though
            // it is not part of ViewContent.
            var forceUpdate = request.ReadBoolean();

            await target.LiveViewport.InitializeContextAsync(context, content, forceUpdate);
        }

        public async Task<IExportProgress> StartExportAsync()
        {
            using var call = InitializeMethodCall(MethodIds.Cad_LiveSyncCall_StartExport);
            // ConfigureAwait(false) lets the continuation run on any thread instead of the
            // caller's context.
            var reader = await call.CallAsync().ConfigureAwait(false);

            // Reads the reference that OnStartExportAsync wrote with WriteReference, so the
            // returned progress object is a reference across the connection.
            var progress = await reader.ReadReferenceAsync<IExportProgress>().ConfigureAwait(false);
            return progress;
        }

        private static async Task OnStartExportAsync(ILiveSyncCall target, RemoteBinaryReader request, RemoteBinaryWriter response)
        {
            var progress = await target.LiveViewport.StartExportAsync();
            response.WriteReference(progress);
        }

        public async Task SetWorldAsync(ExportedWorld.ExportedWorld world)
        {
            // Same cancellation check as InitializeContextAsync. After Cancel, world updates stop
            // being sent.
            if (WorldSerializer is not { } worldSerializer) return;

            using var call = InitializeMethodCall(MethodIds.Cad_LiveSyncCall_SetWorld);

            worldSerializer.WriteWorldReference(call.Request, world);

            await call.CallAsync();
        }

        private static async Task OnSetWorldAsync(ILiveSyncCall target, RemoteBinaryReader request, RemoteBinaryWriter response)
        {
            // Fetches this world as a diff against the previously received one when possible, and
            // records it as the new base.
            var world = await ReadWorldAsync((LiveSyncCall)target, request);
            await target.LiveViewport.SetWorldAsync(world!);
        }

        public async Task FinishExportAsync()
        {
            // There is no WorldSerializer check here, so the finish call is still sent after
            // Cancel.
            using var call = InitializeMethodCall(MethodIds.Cad_LiveSyncCall_FinishExport);
            await call.CallAsync();
        }

        private static async Task OnFinishExportAsync(ILiveSyncCall target, RemoteBinaryReader request, RemoteBinaryWriter response)
        {
            await target.LiveViewport.FinishExportAsync();
        }

        public async Task SetCameraAsync(Camera camera)
        {
            using var call = InitializeMethodCall(MethodIds.Cad_LiveSyncCall_SetCamera);
            call.Request.Write(camera);
            await call.CallAsync();
        }

        private static async Task OnSetCameraAsync(ILiveSyncCall target, RemoteBinaryReader request, RemoteBinaryWriter response)
        {
            var camera = request.ReadCamera();
            await target.LiveViewport.SetCameraAsync(camera);
        }

        public async Task SetCameraSyncStateAsync(bool isActive)
        {
            using var call = InitializeMethodCall(MethodIds.Cad_LiveSyncCall_SetCameraSyncState);
            call.Request.Write(isActive);
            await call.CallAsync();
        }

        private static async Task OnSetCameraSyncStateAsync(ILiveSyncCall target, RemoteBinaryReader request, RemoteBinaryWriter response)
        {
            bool isActive = request.ReadBoolean();
            await target.LiveViewport.SetCameraSyncStateAsync(isActive);
        }

        public async Task SetSunPositionAsync(SunPosition sunPosition)
        {
            using var call = InitializeMethodCall(MethodIds.Cad_LiveSyncCall_SetSunPosition);
            call.Request.Write(sunPosition);
            await call.CallAsync();
        }

        private static async Task OnSetSunPositionAsync(ILiveSyncCall target, RemoteBinaryReader request, RemoteBinaryWriter response)
        {
            var sunPosition = request.ReadSunPosition();
            await target.LiveViewport.SetSunPositionAsync(sunPosition);
        }

        public async Task SetSectionPlaneAsync(SectionPlane sectionPlane)
        {
            using var call = InitializeMethodCall(MethodIds.Cad_LiveSyncCall_SetSectionPlane);
            call.Request.Write(sectionPlane);
            await call.CallAsync();
        }

        private static async Task OnSetSectionPlaneAsync(ILiveSyncCall target, RemoteBinaryReader request, RemoteBinaryWriter response)
        {
            var sectionPlane = request.ReadSectionPlane();
            await target.LiveViewport.SetSectionPlaneAsync(sectionPlane);
        }

        public async Task SetViewportResolutionAsync(int pixelWidth, int pixelHeight)
        {
            using var call = InitializeMethodCall(MethodIds.Cad_LiveSyncCall_SetViewportResolution);
            // Width is written before height, and OnSetViewportResolutionAsync reads two Int32
            // values in that same order.
            call.Request.Write(pixelWidth);
            call.Request.Write(pixelHeight);
            await call.CallAsync();
        }

        private static async Task OnSetViewportResolutionAsync(ILiveSyncCall target, RemoteBinaryReader request, RemoteBinaryWriter response)
        {
            var pixelWidth = request.ReadInt32();
            var pixelHeight = request.ReadInt32();
            await target.LiveViewport.SetViewportResolutionAsync(pixelWidth, pixelHeight);
        }

        public async Task<ViewportSnapshot?> CaptureCurrentViewportAsync()
        {
            using var call = InitializeMethodCall(MethodIds.Cad_LiveSyncCall_CaptureCurrentViewport);
            var reader = await call.CallAsync().ConfigureAwait(false);
            // Mirrors the response.Write(snapshot) in OnCaptureCurrentViewportAsync. The result is
            // nullable, matching the viewport's own return type.
            var snapshot = await reader.ReadViewportSnapshotAsync().ConfigureAwait(false);
            return snapshot;
        }

        private static async Task OnCaptureCurrentViewportAsync(ILiveSyncCall target, RemoteBinaryReader request, RemoteBinaryWriter response)
        {
            var snapshot = await target.LiveViewport.CaptureCurrentViewportAsync();
            response.Write(snapshot);
        }

        public async Task SetBimTrackIssueTransformationAsync(dmat4 transformation)
        {
            using var call = InitializeMethodCall(MethodIds.Cad_LiveSyncCall_SetBimTrackIssueTransformation);
            // A GlmSharp double-precision 4x4 matrix. The handler reads it back with ReadDmat4.
            call.Request.Write(transformation);
            await call.CallAsync();
        }

        private static async Task OnSetBimTrackIssueTransformationAsync(ILiveSyncCall target, RemoteBinaryReader request, RemoteBinaryWriter response)
        {
            var transformation = request.ReadDmat4();
            await target.LiveViewport.SetBimTrackIssueTransformationAsync(transformation);
        }

        public async Task SetAreLiveUpdatesRequestedAsync(bool areLiveUpdatesRequested)
        {
            using var call = InitializeMethodCall(MethodIds.Cad_LiveSyncCall_SetAreLiveUpdatesRequested);
            call.Request.Write(areLiveUpdatesRequested);
            await call.CallAsync();
        }

        private static async Task OnSetAreLiveUpdatesRequestedAsync(ILiveSyncCall target, RemoteBinaryReader request, RemoteBinaryWriter response)
        {
            var areLiveUpdatesRequested = request.ReadBoolean();
            await target.LiveViewport.SetAreLiveUpdatesRequestedAsync(areLiveUpdatesRequested);
        }

        public async Task SetAreLiveUpdatesBlockedByCadAsync(bool areLiveUpdatesBlockedByCad)
        {
            using var call = InitializeMethodCall(MethodIds.Cad_LiveSyncCall_SetAreLiveUpdatesBlockedByCad);
            call.Request.Write(areLiveUpdatesBlockedByCad);
            await call.CallAsync();
        }

        private static async Task OnSetAreLiveUpdatesBlockedByCadAsync(ILiveSyncCall target, RemoteBinaryReader request, RemoteBinaryWriter response)
        {
            var areLiveUpdatesBlockedByCad = request.ReadBoolean();
            await target.LiveViewport.SetAreLiveUpdatesBlockedByCadAsync(areLiveUpdatesBlockedByCad);
        }

        #endregion ILiveViewport


        /// <summary>
        /// Resolves a world handle reference from the request and turns it into a world, using the
        /// last handle this LiveSyncCall received as the base. For a null reference it returns null
        /// and leaves the last handle unchanged.
        /// </summary>
        private static async Task<ExportedWorld.ExportedWorld?> ReadWorldAsync(LiveSyncCall liveSyncCall, RemoteBinaryReader request)
        {
            var worldHandle = await request.ReadReferenceAsync<IExportedWorldHandle>() as IExportedWorldHandle;
            if (worldHandle == null)
                return null;

            // Passed as the base, so if it is a remote handle with a cached world, the fetch below
            // can be a diff instead of a full world.
            var lastWorldHandle = liveSyncCall.GetLastWorld();

            var world = await worldHandle.GetWorldAsync(lastWorldHandle);
            // Stored only after GetWorldAsync succeeds, so a failed fetch keeps the previous base.
            // The handle is stored rather than the world because diffs need the handle's cached
            // world and deserializer.
            liveSyncCall.SetLastWorld(worldHandle);
            return world;
        }

        public static void Configure(IRemoteLogicConfigurator logic)
        {
            // Registers RemoteLiveSyncCall for ILiveSyncCall and binds each method id used above
            // to its handler. A new viewport method needs a sending method, a handler and an entry
            // here.
            logic.DefineType<ILiveSyncCall, RemoteLiveSyncCall>()
                .Factory()
                .Method(MethodIds.Cad_LiveSyncCall_InitializeContext, OnInitializeContextAsync)
                .Method(MethodIds.Cad_LiveSyncCall_StartExport, OnStartExportAsync)
                .Method(MethodIds.Cad_LiveSyncCall_SetWorld, OnSetWorldAsync)
                .Method(MethodIds.Cad_LiveSyncCall_FinishExport, OnFinishExportAsync)
                .Method(MethodIds.Cad_LiveSyncCall_SetCamera, OnSetCameraAsync)
                .Method(MethodIds.Cad_LiveSyncCall_SetCameraSyncState, OnSetCameraSyncStateAsync)
                .Method(MethodIds.Cad_LiveSyncCall_SetSunPosition, OnSetSunPositionAsync)
                .Method(MethodIds.Cad_LiveSyncCall_SetSectionPlane, OnSetSectionPlaneAsync)
                .Method(MethodIds.Cad_LiveSyncCall_SetViewportResolution, OnSetViewportResolutionAsync)
                .Method(MethodIds.Cad_LiveSyncCall_CaptureCurrentViewport, OnCaptureCurrentViewportAsync)
                .Method(MethodIds.Cad_LiveSyncCall_SetBimTrackIssueTransformation, OnSetBimTrackIssueTransformationAsync)
                .Method(MethodIds.Cad_LiveSyncCall_SetAreLiveUpdatesRequested, OnSetAreLiveUpdatesRequestedAsync)
                .Method(MethodIds.Cad_LiveSyncCall_SetAreLiveUpdatesBlockedByCad, OnSetAreLiveUpdatesBlockedByCadAsync);
        }

        #region Dispose

        public void Dispose()
        {
            // SuppressFinalize keeps the finalizer from running again for an instance that was
            // already disposed explicitly.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~RemoteLiveSyncCall()
        {
            Dispose(false);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The disposing flag is not consulted, so the explicit and finalizer paths both cancel
            // and then dispose the token source.
            CancellationTokenSource.Cancel();
            CancellationTokenSource.Dispose();
        }
        #endregion Dispose
    }
}
