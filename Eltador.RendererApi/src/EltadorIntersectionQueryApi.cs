/*
 * Wraps a native, callback-based query for a group's intersections in an awaitable Task. The
 * method registers a local callback with the native API and awaits a TaskCompletionSource. The
 * callback copies the native model and placeholder entity arrays into captured locals and then
 * completes that task. If the token is cancelled or the instance raises its stop request, the
 * awaited task is cancelled and the method returns CANCELLED. Any other failure, including a
 * non-OK start, yields GENERIC_ERROR.
 */
using System;
using System.Runtime.InteropServices;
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

        public async Task<IntersectionQueryResult> QueryIntersectionsOfGroup(
            int groupId,
            CancellationToken cancellationToken = default)
        {
            // The task carries no value; results travel through the captured arrays, which are
            // read only after the await resumes.
            var callbackTcs = new TaskCompletionSource<object>();

            int queryHandle = -1;
            // Empty arrays mean a result built from these locals never holds null.
            var modelInstanceResult = new ModelEntityId[0];
            var placeholderInstanceResult = new ModelEntityId[0];
            GCHandle callbackHandle = default;

            void Callback(
                int referencedQueryHandle,
                uint numModelIntersections,
                IntPtr modelEntities,
                uint numPlaceholderIntersections,
                IntPtr placeholderEntities)
            {
                // The native side calls back once, so the delegate is released from here on.
                callbackHandle.Free();

                // If cancelled, the awaiting method has already returned CANCELLED, so the native
                // data is neither copied nor signalled.
                if (cancellationToken.IsCancellationRequested)
                    return;

                // The arrays are filled before the task completes, so the awaiter sees them set
                // when it resumes.
                modelInstanceResult =
                    MarshallingHelper.MarshallToStructArray<ModelEntityId>(numModelIntersections, modelEntities);
                placeholderInstanceResult =
                    MarshallingHelper.MarshallToStructArray<ModelEntityId>(numPlaceholderIntersections,
                        placeholderEntities);

                // Completing on a thread-pool thread keeps the awaiter's continuation off the
                // native callback's thread.
                Task.Run(() => callbackTcs.TrySetResult(null));
            }

            // The handle keeps the delegate reachable until the native callback has run, also when
            // a cancellation or stop request ends this method first; no native cancel exists.
            EltadorCallbackGroupIntersectionsComputed pinnedCallback = Callback;
            callbackHandle = GCHandle.Alloc(pinnedCallback);

            void CancelQuery()
            {
                callbackTcs.TrySetCanceled();
            }

            void EltadorStopRequestedHandler(object sender, EventArgs e)
            {
                callbackTcs.TrySetCanceled();
            }

            _eltadorInstance.EltadorStopRequested += EltadorStopRequestedHandler;
            // Both cancel paths call TrySetCanceled, so whichever fires first wins and the later
            // one is a no-op.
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

                // A non-OK start is turned into an exception that the general catch below maps to
                // GENERIC_ERROR.
                if (result != EltadorResult.OK)
                    throw new InvalidOperationException();

                // A cancelled task throws TaskCanceledException here, which the
                // OperationCanceledException handler catches.
                await callbackTcs.Task.ConfigureAwait(continueOnCapturedContext: false);
                return new IntersectionQueryResult(result, modelInstanceResult, placeholderInstanceResult);
            }
            catch (OperationCanceledException)
            {
                return new IntersectionQueryResult(EltadorResult.CANCELLED);
            }
            catch
            {
                // A query that did not start never calls back.
                if (callbackHandle.IsAllocated)
                    callbackHandle.Free();
                return new IntersectionQueryResult(EltadorResult.GENERIC_ERROR);
            }
            finally
            {
                // Keeps the local delegate reachable at least until this point on every exit path.
                GC.KeepAlive(pinnedCallback);
                cancellationTokenRegistration.Dispose();
                _eltadorInstance.EltadorStopRequested -= EltadorStopRequestedHandler;
            }
        }
    }
}
