/*
 * Manages native entity groups: creating and removing a group, adding or removing model and
 * placeholder instances, and querying a group's bounding box. Each synchronous method passes its
 * arguments to the matching native function on the held instance, reports the result through
 * HandleResult and returns it. Single-instance methods wrap one ModelEntityId in a one-element
 * array and pass null for per-instance results. The plural methods instead size an output array to
 * match the input. The bounding-box query is asynchronous: it waits for a native callback and also
 * listens to the instance's stop event, so a stop request ends the wait.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Eltador.RendererApi
{
    internal class EltadorEntityGroupApi : IEltadorEntityGroupApi
    {
        private readonly IEltadorApiHandle _eltadorHandle;
        /// <summary>
        /// Instance whose EltadorStopRequested event cancels a pending bounding-box query.
        /// </summary>
        private readonly EltadorInstance _eltadorInstance;

        public EltadorEntityGroupApi(IEltadorApiHandle eltadorHandle, EltadorInstance eltadorInstance)
        {
            _eltadorHandle = eltadorHandle;
            _eltadorInstance = eltadorInstance;
        }

        public EltadorResult AddModelInstanceToEntityGroup(int groupId, uint modelId, uint instanceId)
        {
            ModelEntityId entity = new ModelEntityId(modelId, instanceId);
            // A count of 1 matches the one-element array, and null means no per-instance results
            // are requested.
            EltadorResult result = _eltadorHandle.Api.Eltador_AddModelInstancesToEntityGroup(_eltadorHandle.Instance, groupId, 1, new ModelEntityId[] { entity }, null);
            _eltadorHandle.HandleResult(result, nameof(AddModelInstanceToEntityGroup));
            return result;
        }

        public EltadorResult AddModelInstancesToEntityGroup(int groupId, System.Collections.Generic.IEnumerable<ModelEntityId> instances, out EltadorResult[] resultsPerInstance)
        {
            // The output array gets one slot per input item, and its length is sent as the count.
            // For example, three instances give a three-slot result array and a count of 3, while
            // an empty input sends a count of 0 with empty arrays.
            resultsPerInstance = new EltadorResult[instances.Count()];
            ModelEntityId[] instanceArray = instances.ToArray();
            EltadorResult result = _eltadorHandle.Api.Eltador_AddModelInstancesToEntityGroup(_eltadorHandle.Instance, groupId, (uint)resultsPerInstance.Length, instanceArray, resultsPerInstance);
            _eltadorHandle.HandleResult(result, nameof(AddModelInstancesToEntityGroup));
            return result;
        }

        public EltadorResult AddPlaceholderInstanceToEntityGroup(int groupId, uint placeholderId, uint instanceId)
        {
            // A placeholder id fills the same ModelEntityId slot that a model id fills in the
            // model variant.
            ModelEntityId entity = new ModelEntityId(placeholderId, instanceId);
            EltadorResult result = _eltadorHandle.Api.Eltador_AddPlaceholderInstancesToEntityGroup(_eltadorHandle.Instance, groupId, 1, new ModelEntityId[] { entity }, null);
            _eltadorHandle.HandleResult(result, nameof(AddPlaceholderInstanceToEntityGroup));
            return result;
        }

        public EltadorResult AddPlaceholderInstancesToEntityGroup(int groupId, System.Collections.Generic.IEnumerable<ModelEntityId> instances, out EltadorResult[] resultsPerInstance)
        {
            // Sized and counted the same way as AddModelInstancesToEntityGroup, so the native side
            // can write one result per placeholder instance.
            resultsPerInstance = new EltadorResult[instances.Count()];
            ModelEntityId[] instanceArray = instances.ToArray();
            EltadorResult result = _eltadorHandle.Api.Eltador_AddPlaceholderInstancesToEntityGroup(_eltadorHandle.Instance, groupId, (uint)resultsPerInstance.Length, instanceArray, resultsPerInstance);
            _eltadorHandle.HandleResult(result, nameof(AddPlaceholderInstancesToEntityGroup));
            return result;
        }

        public EltadorResult CreateEntityGroup(int groupId)
        {
            EltadorResult result = _eltadorHandle.Api.Eltador_CreateEntityGroup(_eltadorHandle.Instance, groupId);
            _eltadorHandle.HandleResult(result, nameof(CreateEntityGroup));
            return result;
        }

        public EltadorResult RemoveEntityGroup(int groupId)
        {
            EltadorResult result = _eltadorHandle.Api.Eltador_RemoveEntityGroup(_eltadorHandle.Instance, groupId);
            _eltadorHandle.HandleResult(result, nameof(RemoveEntityGroup));
            return result;
        }

        public EltadorResult RemoveModelInstanceFromEntityGroup(int groupId, uint modelId, uint instanceId)
        {
            ModelEntityId entity = new ModelEntityId(modelId, instanceId);
            // Removal mirrors adding: one entity, a count of 1 and no per-instance results.
            EltadorResult result = _eltadorHandle.Api.Eltador_RemoveModelInstancesFromEntityGroup(_eltadorHandle.Instance, groupId, 1, new ModelEntityId[] { entity }, null);
            _eltadorHandle.HandleResult(result, nameof(RemoveModelInstanceFromEntityGroup));
            return result;
        }

        public EltadorResult RemoveModelInstancesFromEntityGroup(int groupId, System.Collections.Generic.IEnumerable<ModelEntityId> instances, out EltadorResult[] resultsPerInstance)
        {
            // Removal of many instances follows the same sizing rule, so resultsPerInstance lines
            // up index by index with the input order.
            resultsPerInstance = new EltadorResult[instances.Count()];
            ModelEntityId[] instanceArray = instances.ToArray();
            EltadorResult result = _eltadorHandle.Api.Eltador_RemoveModelInstancesFromEntityGroup(_eltadorHandle.Instance, groupId, (uint)resultsPerInstance.Length, instanceArray, resultsPerInstance);
            _eltadorHandle.HandleResult(result, nameof(RemoveModelInstancesFromEntityGroup));
            return result;
        }

        public EltadorResult RemovePlaceholderInstanceFromEntityGroup(int groupId, uint placeholderId, uint instanceId)
        {
            ModelEntityId entity = new ModelEntityId(placeholderId, instanceId);
            EltadorResult result = _eltadorHandle.Api.Eltador_RemovePlaceholderInstancesFromEntityGroup(_eltadorHandle.Instance, groupId, 1, new ModelEntityId[] { entity }, null);
            _eltadorHandle.HandleResult(result, nameof(RemovePlaceholderInstanceFromEntityGroup));
            return result;
        }

        public EltadorResult RemovePlaceholderInstancesFromEntityGroup(int groupId, System.Collections.Generic.IEnumerable<ModelEntityId> instances, out EltadorResult[] resultsPerInstance)
        {
            resultsPerInstance = new EltadorResult[instances.Count()];
            ModelEntityId[] instanceArray = instances.ToArray();
            EltadorResult result = _eltadorHandle.Api.Eltador_RemovePlaceholderInstancesFromEntityGroup(_eltadorHandle.Instance, groupId, (uint)resultsPerInstance.Length, instanceArray, resultsPerInstance);
            _eltadorHandle.HandleResult(result, nameof(RemovePlaceholderInstancesFromEntityGroup));
            return result;
        }

        /// <summary>
        /// Completes once the native callback delivers the box. It returns CANCELLED on a stop
        /// request or a failed start, and GENERIC_ERROR on any other exception.
        /// </summary>
        public async Task<BoundingBoxResult> GetEntityGroupBoundingBox(int groupId = EltadorAPI.NO_GROUP)
        {
            TaskCompletionSource<BoundingBox> callbackTcs = new TaskCompletionSource<BoundingBox>();
            // The result is set on a thread-pool task so that the awaiting code does not continue
            // on the native callback's thread.
            EltadorAPI.EltadorCallbackEntityGroupBoundingBox callback = (_, bBox) => Task.Run(() => callbackTcs.TrySetResult(bBox));

            // Subscribed before the native call, so a stop that arrives while the request is
            // pending cancels the wait.
            _eltadorInstance.EltadorStopRequested += OnStopCapturingCallback;

            try
            {
                EltadorResult result = _eltadorHandle.Api.Eltador_GetEntityGroupBoundingBox(_eltadorHandle.Instance, groupId, callback);
                _eltadorHandle.HandleResult(result, nameof(GetEntityGroupBoundingBox));
                // Without this, the await would wait for a callback on a request that was not
                // accepted. Cancelling means the caller sees CANCELLED instead of the native
                // failure code, which HandleResult has already reported.
                if(result != EltadorResult.SUCCESS)
                {
                    callbackTcs.TrySetCanceled();
                }

                BoundingBox bBox = await callbackTcs.Task.ConfigureAwait(false);
                // On this path the result passed along is the start result, which is SUCCESS.
                return new BoundingBoxResult(result, bBox);
            }
            catch (TaskCanceledException)
            {
                return new BoundingBoxResult(EltadorResult.CANCELLED, default(BoundingBox));
            }
            catch (Exception)
            {
                return new BoundingBoxResult(EltadorResult.GENERIC_ERROR, default(BoundingBox));
            }
            finally
            {
                // Unsubscribing in finally stops the local handler from running after this query
                // has ended, whichever way it ended.
                _eltadorInstance.EltadorStopRequested -= OnStopCapturingCallback;
                // Keeps the callback delegate reachable until the wait is over, because the
                // garbage collector cannot see the reference the native side holds.
                GC.KeepAlive(callback);
            }

            void OnStopCapturingCallback(object sender, EventArgs e)
            {
                callbackTcs.TrySetCanceled();
            }
        }
    }
}
