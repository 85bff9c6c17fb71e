using System;
using System.Threading;
using System.Threading.Tasks;
using static Eltador.RendererApi.EltadorAPI;

namespace Eltador.RendererApi
{
    internal class EltadorIntersectionQueryApi : IEltadorIntersectionQueryApi
    {
        private readonly IEltadorApiHandle _eltadorHandle;
        private readonly EltadorInstance _eltadorInstance;

        public EltadorIntersectionQueryApi(IEltadorApiHandle eltadorHandle, EltadorInstance eltadorInstance)
        {
            _eltadorHandle = eltadorHandle;
            _eltadorInstance = eltadorInstance;
        }

        /// <summary>
        /// Runs one native intersection query for a group and waits for its callback. Cancellation
        /// or a renderer stop request yields a CANCELLED result, and any other failure yields
        /// GENERIC_ERROR; neither case throws.
        /// </summary>
        public async Task<IntersectionQueryResult> QueryIntersectionsOfGroup(
            int groupId,
            CancellationToken cancellationToken = default)
        {
            var callbackTcs = new TaskCompletionSource<object>();

            int queryHandle = -1;
            var modelInstanceResult = new ModelEntityId[0];
            var placeholderInstanceResult = new ModelEntityId[0];

            void Callback(
                int referencedQueryHandle,
                uint numModelIntersections,
                IntPtr modelEntities,
                uint numPlaceholderIntersections,
                IntPtr placeholderEntities)
            {
                // Once cancellation is requested, late results are dropped. The task has already
                // been cancelled by the registration.
                if (cancellationToken.IsCancellationRequested)
                    return;

                modelInstanceResult =
                    MarshallingHelper.MarshallToStructArray<ModelEntityId>(numModelIntersections, modelEntities);
                placeholderInstanceResult =
                    MarshallingHelper.MarshallToStructArray<ModelEntityId>(numPlaceholderIntersections,
                        placeholderEntities);

                // The task is completed on the thread pool so that continuations do not run on the
                // native callback thread.
                Task.Run(() => callbackTcs.TrySetResult(null));
            }

            // This local reference keeps the delegate reachable, and GC.KeepAlive in the finally
            // block holds it until the query finishes.
            EltadorCallbackGroupIntersectionsComputed pinnedCallback = Callback;

            void CancelQuery()
            {
                callbackTcs.TrySetCanceled();
            }

            void EltadorStopRequestedHandler(object sender, EventArgs e)
            {
                callbackTcs.TrySetCanceled();
            }

            _eltadorInstance.EltadorStopRequested += EltadorStopRequestedHandler;
            CancellationTokenRegistration cancellationTokenRegistration = cancellationToken.Register(CancelQuery);
            try
            {
                EltadorResult result =
                    _eltadorHandle.Api.Eltador_QueryIntersectionsOfGroup(
                        _eltadorHandle.Instance,
                        groupId,
                        ref queryHandle,
                        pinnedCallback);
                _eltadorHandle.HandleResult(result, nameof(QueryIntersectionsOfGroup));

                // The exception is caught by the general handler below and turned into
                // GENERIC_ERROR.
                if (result != EltadorResult.OK)
                    throw new InvalidOperationException();

                await callbackTcs.Task.ConfigureAwait(continueOnCapturedContext: false);
                return new IntersectionQueryResult(result, modelInstanceResult, placeholderInstanceResult);
            }
            catch (OperationCanceledException)
            {
                return new IntersectionQueryResult(EltadorResult.CANCELLED);
            }
            catch
            {
                return new IntersectionQueryResult(EltadorResult.GENERIC_ERROR);
            }
            finally
            {
                GC.KeepAlive(pinnedCallback);
                cancellationTokenRegistration.Dispose();
                // Unsubscribing matters because the instance event would otherwise keep this
                // query's handler alive.
                _eltadorInstance.EltadorStopRequested -= EltadorStopRequestedHandler;
            }
        }
    }
}
