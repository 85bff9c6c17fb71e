/*
 * Requests footprint paths from the native side and returns them asynchronously as per-path vertex
 * counts plus one flat vertex array. The callback copies the native arrays into managed arrays
 * captured by the method, and then a thread-pool task completes the awaited task. A stop request
 * from the instance cancels the wait, while the cancellation token is checked only when the
 * callback runs.
 */
using System;
using System.Runtime.InteropServices;
using GlmSharp;
using System.Threading;
using System.Threading.Tasks;
using static Eltador.RendererApi.EltadorAPI;

namespace Eltador.RendererApi
{
    internal class EltadorFootprintPathApi : IEltadorFootprintPathApi
    {
        private readonly IEltadorApiHandle _eltadorHandle;
        private readonly EltadorInstance _eltadorInstance;

        public EltadorFootprintPathApi(IEltadorApiHandle eltadorHandle, EltadorInstance eltadorInstance)
        {
            _eltadorHandle = eltadorHandle;
            _eltadorInstance = eltadorInstance;
        }

        public async Task<FootprintPathDataResult> RequestFootprintPaths(CancellationToken cancellationToken = default)
        {
            TaskCompletionSource<object> callbackTcs = new TaskCompletionSource<object>();
            // Passed as the level argument of the native request.
            const int UseActiveEnLevel = 0;
            uint[] numberOfVerticesPerPath = new uint[0];
            vec2[] vertices = new vec2[0];

            GCHandle callbackHandle = default;
            EltadorCallbackFootprintPaths callback = (uint numPaths, IntPtr numVerticesPerPathArray, uint numTotalVertices, IntPtr verticeArray, IntPtr _) =>
            {
                // The native side calls back once, so the delegate is released from here on.
                callbackHandle.Free();

                // The token is consulted only here, so cancelling it does not end the wait early.
                // When the callback arrives after cancellation, no data is copied.
                if (cancellationToken.IsCancellationRequested)
                {
                    callbackTcs.TrySetCanceled();
                    return;
                }

                // Copies numPaths uint values and numTotalVertices vec2 values out of native
                // memory while the callback is still running.
                numberOfVerticesPerPath = MarshallingHelper.MarshallToUintArray(numPaths, numVerticesPerPathArray);
                vertices = MarshallingHelper.MarshallToStructArray<vec2>(numTotalVertices, verticeArray);
                Task.Run(() => callbackTcs.TrySetResult(null));
            };

            // The handle keeps the delegate reachable until the native callback has run, also when a
            // stop request ends this method first; no native cancel exists.
            callbackHandle = GCHandle.Alloc(callback);
            _eltadorInstance.EltadorStopRequested += OnStopCapturingCallback;

            try
            {
                EltadorResult result = _eltadorHandle.Api.Eltador_RequestFootprintPaths(_eltadorHandle.Instance, callback, UseActiveEnLevel);
                _eltadorHandle.HandleResult(result, nameof(RequestFootprintPaths));
                if(result != EltadorResult.SUCCESS)
                {
                    // The throw lands in the general catch below, which frees the handle and
                    // returns GENERIC_ERROR.
                    throw new InvalidOperationException();
                }

                await callbackTcs.Task.ConfigureAwait(false);
                return new FootprintPathDataResult(result, numberOfVerticesPerPath, vertices);
            }
            catch (OperationCanceledException)
            {
                return new FootprintPathDataResult(EltadorResult.CANCELLED);
            }
            catch (Exception)
            {
                // A request that did not start never calls back.
                if (callbackHandle.IsAllocated)
                    callbackHandle.Free();
                return new FootprintPathDataResult(EltadorResult.GENERIC_ERROR);
            }
            finally
            {
                _eltadorInstance.EltadorStopRequested -= OnStopCapturingCallback;
                // Keeps the delegate reachable until the method ends, alongside the GCHandle.
                GC.KeepAlive(callback);
            }

            void OnStopCapturingCallback(object sender, EventArgs e)
            {
                callbackTcs.TrySetCanceled();
            }
        }
    }
}
