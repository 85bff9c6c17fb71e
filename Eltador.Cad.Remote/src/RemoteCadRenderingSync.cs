/*
 * Remote proxy and serving-side handlers for ICadRenderingSync, built like the rendering session
 * proxy: public methods write arguments under a method id, and static handlers read them back and
 * call the real target. Besides methods, it forwards two events, which Configure registers with
 * add, remove and read delegates on the target. Starting live sync returns an ICadRenderingSession
 * by reference, which is why Configure also sets up the session proxy.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Eltador.Cad.RenderingSync;
using Eltador.Cad.Views;
using Eltador.Remote;

namespace Eltador.Cad.Remote
{
    public class RemoteCadRenderingSync : RemoteProxy<ICadRenderingSync>, ICadRenderingSync
    {
        public event EventHandler<AsyncEventArgs> StartRendererRequested;

        public event EventHandler<AsyncEventArgs> OpenDocumentPanelRequested;

        public async Task<ICadRenderingSession> ExportAndStartLiveSyncAsync(ILiveViewport viewport, CancellationToken cancellationToken)
        {
            // The token is given to the call itself, and the matching handler also receives a
            // token that it passes to the target; this is the only method of this class that takes
            // one.
            using var call = InitializeMethodCall(MethodIds.Cad_RenderingSync_ExportAndStartLiveSync, cancellationToken);
            call.Request.WriteReference(viewport);
            var response = await call.CallAsync();
            return await response.ReadReferenceAsync<ICadRenderingSession>();
        }

        private static async Task OnExportAndStartLiveSyncAsync(ICadRenderingSync target, RemoteBinaryReader request, RemoteBinaryWriter response, CancellationToken cancellationToken)
        {
            var viewport = await request.ReadReferenceAsync<ILiveViewport>();
            var session = await target.ExportAndStartLiveSyncAsync(viewport, cancellationToken);
            // The new session is written as a reference and read on the calling side with
            // ReadReferenceAsync<ICadRenderingSession>.
            response.WriteReference(session);
        }

        public async Task PreselectViewForNextStartAsync(ICadView view)
        {
            using var call = InitializeMethodCall(MethodIds.Cad_RenderingSync_PreselectViewForNextStart);
            call.Request.WriteReference(view);
            await call.CallAsync();
        }

        private static async Task OnPreselectViewForNextStartAsync(ICadRenderingSync target, RemoteBinaryReader request, RemoteBinaryWriter response)
        {
            var view = await request.ReadReferenceAsync<ICadView>();
            await target.PreselectViewForNextStartAsync(view);
        }

        public async Task SetGraphicsOverrideStateAsync(bool isEnabled)
        {
            using var call = InitializeMethodCall(MethodIds.Cad_RenderingSync_SetGraphicsOverrideState);
            call.Request.Write(isEnabled);
            await call.CallAsync();
        }

        private static async Task OnSetGraphicsOverrideStateAsync(ICadRenderingSync target, RemoteBinaryReader request, RemoteBinaryWriter response)
        {
            var isEnabled = request.ReadBoolean();

            await target.SetGraphicsOverrideStateAsync(isEnabled);
        }

        public async Task StopAllLiveSyncAsync()
        {
            // StopAllLiveSyncAsync travels under the StopRenderingSync id and is served by
            // OnStopRenderingSyncAsync; the names differ, so the id, this method and its
            // registration must be kept in step when renaming.
            using var call = InitializeMethodCall(MethodIds.Cad_RenderingSync_StopRenderingSync);
            await call.CallAsync();
        }

        public static async Task OnStopRenderingSyncAsync(ICadRenderingSync target, RemoteBinaryReader request, RemoteBinaryWriter response)
        {
            await target.StopAllLiveSyncAsync();
        }

        public static void Configure(IRemoteLogicConfigurator logic)
        {
            logic.DefineType<ICadRenderingSync, RemoteCadRenderingSync>()
                .Factory()
                .Method(MethodIds.Cad_RenderingSync_ExportAndStartLiveSync, OnExportAndStartLiveSyncAsync)
                .Method(MethodIds.Cad_RenderingSync_PreselectViewForNextStart, OnPreselectViewForNextStartAsync)
                .Method(MethodIds.Cad_RenderingSync_SetGraphicsOverrideState, OnSetGraphicsOverrideStateAsync)
                .Method(MethodIds.Cad_RenderingSync_StopRenderingSync, OnStopRenderingSyncAsync)
                .Event(MethodIds.Cad_RenderingSync_StartRendererRequested, (target, handler) => target.StartRendererRequested += handler, (target, handler) => target.StartRendererRequested -= handler, target => target.StartRendererRequested)
                .Event(MethodIds.Cad_RenderingSync_OpenDocumentPanelRequested, (target, handler) => target.OpenDocumentPanelRequested += handler, (target, handler) => target.OpenDocumentPanelRequested -= handler, target => target.OpenDocumentPanelRequested);

            // RemoteCadRenderingSession and RemoteLiveViewport match the result and the argument
            // types of ExportAndStartLiveSyncAsync, so configuring this type configures them too.
            RemoteCadRenderingSession.Configure(logic);
            RemoteLiveViewport.Configure(logic);
            RemoteFlatWorldHandle.Configure(logic);
        }
    }
}
