/*
 * Client and server halves of a remote ICadRenderingSession. Each public method packs its
 * arguments into a request tagged with a method id, awaits the call and, when there is a result,
 * reads it from the response. The matching private static handler runs on the serving side: it
 * reads the arguments back in the same order, calls the real session and writes any result.
 * Configure ties each id to its handler, so a method, its handler and its registration must change
 * together.
 */
using System;
using System.Threading.Tasks;
using Eltador.Cad.Assets;
using Eltador.Cad.Bim;
using Eltador.Cad.Documents;
using Eltador.Cad.Materials;
using Eltador.Cad.RenderingSync;
using Eltador.Cad.Views;
using Eltador.Remote;

namespace Eltador.Cad.Remote
{
    public class RemoteCadRenderingSession : RemoteProxy<ICadRenderingSession>, ICadRenderingSession
    {
        public async Task StopLiveSyncAsync()
        {
            // The using disposes the call once the reply has arrived, and also when CallAsync
            // throws.
            using var call = InitializeMethodCall(MethodIds.Cad_RenderingSession_StopLiveSync);
            await call.CallAsync();
        }

        /// <summary>
        /// The request carries no arguments, so the handler reads nothing, writes nothing back, and
        /// the caller only waits for completion.
        /// </summary>
        private static async Task OnStopLiveSyncAsync(ICadRenderingSession target, RemoteBinaryReader request, RemoteBinaryWriter response)
        {
            await target.StopLiveSyncAsync();
        }

        public async Task ExportViewportAsync()
        {
            using var call = InitializeMethodCall(MethodIds.Cad_RenderingSession_ExportViewport);
            await call.CallAsync();
        }

        private static async Task OnExportViewportAsync(ICadRenderingSession target, RemoteBinaryReader request, RemoteBinaryWriter response)
        {
            await target.ExportViewportAsync();
        }

        public async Task ExportDocumentAsync(ICadDocument document)
        {
            using var call = InitializeMethodCall(MethodIds.Cad_RenderingSession_ExportDocument);
            // The document goes by reference, and OnExportDocumentAsync reads it back with
            // ReadReferenceAsync<ICadDocument>, the counterpart of WriteReference.
            call.Request.WriteReference(document);
            await call.CallAsync();
        }

        private static async Task OnExportDocumentAsync(ICadRenderingSession target, RemoteBinaryReader request, RemoteBinaryWriter response)
        {
            var document = await request.ReadReferenceAsync<ICadDocument>();

            await target.ExportDocumentAsync(document);
        }

        public async Task ExportViewAsync(ICadView view)
        {
            using var call = InitializeMethodCall(MethodIds.Cad_RenderingSession_ExportView);
            call.Request.WriteReference(view);
            await call.CallAsync();
        }

        /// <summary>
        /// Mirrors ExportViewAsync: exactly one view reference is read, matching the single
        /// WriteReference on the calling side.
        /// </summary>
        private static async Task OnExportViewAsync(ICadRenderingSession target, RemoteBinaryReader request, RemoteBinaryWriter response)
        {
            var view = await request.ReadReferenceAsync<ICadView>();

            await target.ExportViewAsync(view);
        }

        public async Task SetReportedViewAsync(ICadView view)
        {
            using var call = InitializeMethodCall(MethodIds.Cad_RenderingSession_SetReportedView);
            call.Request.WriteReference(view);
            await call.CallAsync();
        }

        private static async Task OnSetReportedViewAsync(ICadRenderingSession target, RemoteBinaryReader request, RemoteBinaryWriter response)
        {
            var view = await request.ReadReferenceAsync<ICadView>();

            await target.SetReportedViewAsync(view);
        }

        public async Task SetCaptureStateAsync(CaptureState captureState)
        {
            using var call = InitializeMethodCall(MethodIds.Cad_RenderingSession_SetCaptureState);
            // Fields go out in a fixed order, IsCapturing then CapturingAllowed. For IsCapturing =
            // true and CapturingAllowed = false the request holds true, false, and
            // OnSetCaptureStateAsync rebuilds the same CaptureState only because it reads them in
            // that order.
            call.Request.Write(captureState.IsCapturing);
            call.Request.Write(captureState.CapturingAllowed);
            await call.CallAsync();
        }

        private static async Task OnSetCaptureStateAsync(ICadRenderingSession target, RemoteBinaryReader request, RemoteBinaryWriter response)
        {
            var isCapturing = request.ReadBoolean();
            var capturingAllowed = request.ReadBoolean();
            var captureState = new CaptureState
            {
                IsCapturing = isCapturing,
                CapturingAllowed = capturingAllowed
            };

            await target.SetCaptureStateAsync(captureState);
        }

        public async Task SetLiveUpdatesRestrictionAsync(LiveUpdatesRestriction liveUpdatesRestriction)
        {
            using var call = InitializeMethodCall(MethodIds.Cad_RenderingSession_SetLiveUpdatesRestriction);
            // The enum travels as its int value and is cast back in
            // OnSetLiveUpdatesRestrictionAsync, so both ends must agree on the numeric values of
            // LiveUpdatesRestriction.
            call.Request.Write((int) liveUpdatesRestriction);
            await call.CallAsync();
        }

        private static async Task OnSetLiveUpdatesRestrictionAsync(ICadRenderingSession target, RemoteBinaryReader request, RemoteBinaryWriter response)
        {
            var liveUpdatesRestriction = (LiveUpdatesRestriction) request.ReadInt32();

            await target.SetLiveUpdatesRestrictionAsync(liveUpdatesRestriction);
        }

        public async Task OverwriteMaterialAsync(ICadMaterial material, Material data)
        {
            using var call = InitializeMethodCall(MethodIds.Cad_RenderingSession_OverwriteMaterial);
            // The target material goes by reference while the new material data is written by
            // value, and the handler reads them in this same order.
            call.Request.WriteReference(material);
            call.Request.Write(data);
            await call.CallAsync();
        }

        private static async Task OnOverwriteMaterialAsync(ICadRenderingSession target, RemoteBinaryReader request, RemoteBinaryWriter response)
        {
            var material = await request.ReadReferenceAsync<ICadMaterial>();
            var data = await request.ReadMaterialAsync();

            await target.OverwriteMaterialAsync(material, data);
        }

        public async Task<AssetOperationResult[]> ExecuteAssetOperationsAsync(IProgress<int> progress, params ICadAssetOperation[] operations)
        {
            using var call = InitializeMethodCall(MethodIds.Cad_RenderingSession_ExecuteAssetOperations);
            call.Request.WriteReference(progress);
            // The count precedes the operations so the handler can size its array before reading
            // them; with no operations the count is 0 and nothing else follows.
            call.Request.Write(operations.Length);
            foreach (var operation in operations)
            {
                call.Request.Write(operation);
            }

            var response = await call.CallAsync();
            // The response carries no count of its own. The caller reads one result per operation
            // it sent, so the target must return a result array as long as the operations array: 3
            // operations in, 3 results out.
            var result = new AssetOperationResult[operations.Length];
            for (var i = 0; i < result.Length; i++)
            {
                result[i] = await response.ReadAssetOperationResultAsync();
            }

            return result;
        }

        private static async Task OnExecuteAssetOperationsAsync(ICadRenderingSession target, RemoteBinaryReader request, RemoteBinaryWriter response)
        {
            var progress = await request.ReadReferenceAsync<IProgress<int>>();
            var operations = new ICadAssetOperation[request.ReadInt32()];
            for (var i = 0; i < operations.Length; i++)
            {
                operations[i] = request.ReadAssetOperation();
            }

            var result = await target.ExecuteAssetOperationsAsync(progress, operations);

            // Results are written without a length prefix, because the calling side already knows
            // how many to read from the operation count it sent.
            foreach (var operationResult in result)
            {
                response.Write(operationResult);
            }
        }

        public async Task<IBimElement[]> GetAllBimElementsAsync()
        {
            using var call = InitializeMethodCall(MethodIds.Cad_RenderingSession_GetAllBimElements);
            var response = await call.CallAsync();
            // ReadReferencesAsync is the counterpart of WriteReferences in the handler and yields
            // the whole array in one read.
            return await response.ReadReferencesAsync<IBimElement>();
        }

        private static async Task OnGetAllBimElementsAsync(ICadRenderingSession target, RemoteBinaryReader request, RemoteBinaryWriter response)
        {
            var result = await target.GetAllBimElementsAsync();

            response.WriteReferences(result);
        }

        public static void Configure(IRemoteLogicConfigurator logic)
        {
            // Factory registers how proxies of this type are created, and each Method pairs a
            // method id with the handler that serves it; an id used by a public method but not
            // registered here has no handler on the serving side.
            logic.DefineType<ICadRenderingSession, RemoteCadRenderingSession>()
                .Factory()
                .Method(MethodIds.Cad_RenderingSession_StopLiveSync, OnStopLiveSyncAsync)
                .Method(MethodIds.Cad_RenderingSession_ExportViewport, OnExportViewportAsync)
                .Method(MethodIds.Cad_RenderingSession_ExportDocument, OnExportDocumentAsync)
                .Method(MethodIds.Cad_RenderingSession_ExportView, OnExportViewAsync)
                .Method(MethodIds.Cad_RenderingSession_SetReportedView, OnSetReportedViewAsync)
                .Method(MethodIds.Cad_RenderingSession_SetCaptureState, OnSetCaptureStateAsync)
                .Method(MethodIds.Cad_RenderingSession_SetLiveUpdatesRestriction, OnSetLiveUpdatesRestrictionAsync)
                .Method(MethodIds.Cad_RenderingSession_OverwriteMaterial, OnOverwriteMaterialAsync)
                .Method(MethodIds.Cad_RenderingSession_ExecuteAssetOperations, OnExecuteAssetOperationsAsync)
                .Method(MethodIds.Cad_RenderingSession_GetAllBimElements, OnGetAllBimElementsAsync);

            // RemoteProgress and RemoteBimElement are configured along with the session, so a
            // caller that configures the session does not register them separately.
            RemoteProgress.Configure(logic);
            RemoteBimElement.Configure(logic);
        }
    }
}
