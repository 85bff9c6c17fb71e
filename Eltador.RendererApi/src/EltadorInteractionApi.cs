/*
 * Wraps the native renderer's interaction functions: entering and leaving interaction, placement,
 * drag-selection and group-translation modes, highlighting model and placeholder instances,
 * registering callbacks, generating asset distributions, and composing or decomposing
 * transformation matrices. Each public method reads the native function table and instance pointer
 * from the shared handle, calls one native function, and passes the code to HandleResult. Callback
 * setters pin the delegate and return its handle as an IDisposable. Highlight calls funnel into
 * two private helpers, parameterized by the native function, that validate, pin, call and convert
 * per-entity results. The asset distribution call turns a one-shot native callback into a Task.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using static Eltador.RendererApi.EltadorAPI;
using GlmSharp;

namespace Eltador.RendererApi
{
    /// <summary>
    /// Thin wrapper over the native interaction calls. Every public call logs or handles the native
    /// result through the handle, then still returns it, so callers must check the value
    /// themselves.
    /// </summary>
    internal class EltadorInteractionApi : IEltadorInteractionApi
    {
        /// <summary>
        /// The one piece of state shared by every method, supplying the native function table
        /// (Api), the instance pointer passed as the first native argument, and HandleResult for
        /// reporting each code.
        /// </summary>
        private readonly IEltadorApiHandle _eltadorHandle;

        /// <summary>
        /// Stores the handle without checking it, so a null handle only surfaces as a
        /// NullReferenceException on the first call that dereferences it.
        /// </summary>
        public EltadorInteractionApi(IEltadorApiHandle eltadorHandle)
        {
            _eltadorHandle = eltadorHandle;
        }

        /// <summary>
        /// Has no Enter/Leave bookkeeping of its own; whether entering twice or leaving without
        /// entering is allowed is decided by the native code, and the caller sees that only through
        /// the returned code.
        /// </summary>
        public EltadorResult EnterSceneInteractionMode()
        {
            var result = _eltadorHandle.Api.Eltador_EnterSceneInteractionMode(_eltadorHandle.Instance);
            _eltadorHandle.HandleResult(result, nameof(EnterSceneInteractionMode));

            return result;
        }

        public EltadorResult LeaveSceneInteractionMode()
        {
            var result = _eltadorHandle.Api.Eltador_LeaveSceneInteractionMode(_eltadorHandle.Instance);
            _eltadorHandle.HandleResult(result, nameof(LeaveSceneInteractionMode));

            return result;
        }

        /// <summary>
        /// The native function is passed as a method group and converted to
        /// SetModelEntityHighlightsDelegate, so its parameters must match that private delegate
        /// exactly. The effect is validated the same way as in the array form, but no per-entity
        /// results are collected.
        /// </summary>
        public EltadorResult SetModelHighlight(uint modelId, uint instanceId, IVisualEffect visualEffect)
        {
            return SetModelEntityHighlights(
                _eltadorHandle.Api.Eltador_SetModelHighlights,
                modelId,
                instanceId,
                visualEffect);
        }

        /// <summary>
        /// Single-instance removal, routed through the array helper with a one-element array and
        /// with the per-entity results discarded.
        /// </summary>
        public EltadorResult RemoveModelHighlight(uint modelId, uint instanceId)
        {
            return RemoveModelEntityHighlights(
                _eltadorHandle.Api.Eltador_RemoveModelHighlights,
                modelId,
                instanceId);
        }

        /// <summary>
        /// The results array lines up index by index with modelEntityIds, so result 2 belongs to id
        /// 2. When the input is rejected as INVALID_PARAMETER, resultPerEntity is null rather than
        /// empty.
        /// </summary>
        public EltadorResult SetModelHighlights(
            ModelEntityId[] modelEntityIds,
            IVisualEffect visualEffect,
            out EltadorResult[] resultPerEntity)
        {
            return SetModelEntityHighlights(
                _eltadorHandle.Api.Eltador_SetModelHighlights,
                modelEntityIds,
                visualEffect,
                out resultPerEntity,
                provideResultsPerEntry: true);
        }

        /// <summary>
        /// Same contract as SetModelHighlights without an effect: results match the ids by index,
        /// and a null or empty id list returns INVALID_PARAMETER with a null results array.
        /// </summary>
        public EltadorResult RemoveModelHighlights(
            ModelEntityId[] modelEntityIds,
            out EltadorResult[] resultPerEntity)
        {
            return RemoveModelEntityHighlights(
                _eltadorHandle.Api.Eltador_RemoveModelHighlights,
                modelEntityIds,
                out resultPerEntity,
                provideResultsPerEntry: true);
        }

        /// <summary>
        /// Shares the model highlight helper, so placeholder ids travel in the model slot of
        /// ModelEntityId and only the native function differs.
        /// </summary>
        public EltadorResult SetPlaceholderHighlight(uint placeholderId, uint instanceId, IVisualEffect visualEffect)
        {
            return SetModelEntityHighlights(
                _eltadorHandle.Api.Eltador_SetPlaceholderHighlights,
                placeholderId,
                instanceId,
                visualEffect);
        }

        /// <summary>
        /// Placeholder counterpart of RemoveModelHighlight; the only difference is the native
        /// function handed to the shared helper.
        /// </summary>
        public EltadorResult RemovePlaceholderHighlight(uint placeholderId, uint instanceId)
        {
            return RemoveModelEntityHighlights(
                _eltadorHandle.Api.Eltador_RemovePlaceholderHighlights,
                placeholderId,
                instanceId);
        }

        /// <summary>
        /// Behaves like SetModelHighlights, including the in-place default outline width and the
        /// null results array on invalid input.
        /// </summary>
        public EltadorResult SetPlaceholderHighlights(
            ModelEntityId[] placeholderModelEntityIds,
            IVisualEffect visualEffect,
            out EltadorResult[] resultsPerEntity)
        {
            return SetModelEntityHighlights(
                _eltadorHandle.Api.Eltador_SetPlaceholderHighlights,
                placeholderModelEntityIds,
                visualEffect,
                out resultsPerEntity,
                provideResultsPerEntry: true);
        }

        /// <summary>
        /// Behaves like RemoveModelHighlights but calls the native placeholder removal function.
        /// </summary>
        public EltadorResult RemovePlaceholderHighlights(
            ModelEntityId[] placeholderModelEntityIds,
            out EltadorResult[] resultsPerEntity)
        {
            return RemoveModelEntityHighlights(
                _eltadorHandle.Api.Eltador_RemovePlaceholderHighlights,
                placeholderModelEntityIds,
                out resultsPerEntity,
                provideResultsPerEntry: true);
        }

        public EltadorResult SetOnEntityInteractionCallback(
            SceneEntityType entityType,
            int groupId,
            uint eventMask,
            EltadorCallbackMouseEntityInteractionEvent onMouseOver,
            out IDisposable subscriptionContext)
        {
            // The pinned handle keeps the delegate alive while native code holds its pointer.
            // Disposing the returned context releases it, so dispose it only after the native side
            // stops calling back.
            EltadorCallbackMouseEntityInteractionEvent pinnedOnMouseOverDelegate =
                onMouseOver.MakePinnedDelegate(out GCHandle delegateHandle);
            // The subscription context is created before the native call, so it exists even when
            // registration fails and the caller still owns its disposal.
            subscriptionContext = new CallbackHandleWrapper(delegateHandle);

            // entityType, groupId and eventMask are forwarded unchanged; any filtering they imply
            // happens on the native side.
            EltadorResult result = _eltadorHandle.Api.Eltador_SetOnEntityInteractionCallback(
                _eltadorHandle.Instance,
                entityType,
                groupId,
                eventMask,
                pinnedOnMouseOverDelegate);
            // The code is returned even on failure, and subscriptionContext was already assigned
            // above, so a failed registration still leaves a pinned delegate that the caller must
            // dispose.
            _eltadorHandle.HandleResult(result, nameof(SetOnEntityInteractionCallback));

            return result;
        }

        /// <summary>
        /// Each call pins a new delegate and hands out a new context. This class never disposes an
        /// earlier context, so a caller that registers again keeps ownership of the previous one.
        /// </summary>
        public EltadorResult SetOnPlaceholderPlacedCallback(
            EltadorCallbackPlaceholderPlaced callback,
            out IDisposable subscriptionContext)
        {
            EltadorCallbackPlaceholderPlaced pinnedDelegate =
                callback.MakePinnedDelegate(out GCHandle delegateHandle);
            subscriptionContext = new CallbackHandleWrapper(delegateHandle);

            EltadorResult result = _eltadorHandle.Api.Eltador_SetOnPlaceholderPlacedCallback(
                _eltadorHandle.Instance,
                pinnedDelegate);
            _eltadorHandle.HandleResult(result, nameof(SetOnPlaceholderPlacedCallback));

            return result;
        }

        /// <summary>
        /// The placeholder id is forwarded unchanged; nothing here checks that it names a known
        /// placeholder.
        /// </summary>
        public EltadorResult EnterSingleAssetPlacementMode(uint placeholderId)
        {
            EltadorResult result = _eltadorHandle.Api.Eltador_EnterSingleAssetPlacementMode(
                _eltadorHandle.Instance,
                placeholderId);
            _eltadorHandle.HandleResult(result, nameof(EnterSingleAssetPlacementMode));

            return result;
        }

        /// <summary>
        /// Takes no id, unlike EnterSingleAssetPlacementMode, so it ends whichever single placement
        /// is active on the instance.
        /// </summary>
        public EltadorResult LeaveSingleAssetPlacementMode()
        {
            EltadorResult result = _eltadorHandle.Api.Eltador_LeaveSingleAssetPlacementMode(_eltadorHandle.Instance);
            _eltadorHandle.HandleResult(result, nameof(LeaveSingleAssetPlacementMode));

            return result;
        }

        /// <summary>
        /// Calls the native function Eltador_ClearSelectedAssetPlacementArea; the public name
        /// differs from the native one, which matters when searching logs, since HandleResult
        /// receives the public name.
        /// </summary>
        public EltadorResult ClearMultiAssetPlacementSelectionArea()
        {
            EltadorResult result = _eltadorHandle.Api.Eltador_ClearSelectedAssetPlacementArea(_eltadorHandle.Instance);
            _eltadorHandle.HandleResult(result, nameof(ClearMultiAssetPlacementSelectionArea));

            return result;
        }

        /// <summary>
        /// Like the other mode switches, it only forwards to the native function and reports the
        /// code; no mode flag is kept on the managed side.
        /// </summary>
        public EltadorResult EnterMultiAssetPlacementMode()
        {
            var result = _eltadorHandle.Api.Eltador_EnterMultiAssetPlacementMode(_eltadorHandle.Instance);
            _eltadorHandle.HandleResult(result, nameof(EnterMultiAssetPlacementMode));

            return result;
        }

        public EltadorResult LeaveMultiAssetPlacementMode()
        {
            var result = _eltadorHandle.Api.Eltador_LeaveMultiAssetPlacementMode(_eltadorHandle.Instance);
            _eltadorHandle.HandleResult(result, nameof(LeaveMultiAssetPlacementMode));

            return result;
        }

        /// <summary>
        /// The enum value is passed straight through, so an out-of-range cast value reaches native
        /// code unchecked.
        /// </summary>
        public EltadorResult SetAssetAreaSelectionMethod(MultiAssetPlacementAreaSelectionMethod selectionMethod)
        {
            var result = _eltadorHandle.Api.Eltador_SetAssetAreaSelectionMethod(_eltadorHandle.Instance, 
                selectionMethod);
            _eltadorHandle.HandleResult(result, nameof(SetAssetAreaSelectionMethod));

            return result;
        }

        /// <summary>
        /// Follows the same pin-then-register pattern as the other callback setters; the context
        /// must outlive every native invocation of the callback.
        /// </summary>
        public EltadorResult SetOnAreaSelectionStateChangedCallback(EltadorCallbackAreaSelectionStateChanged callback, out IDisposable subscriptionContext)
        {
            EltadorCallbackAreaSelectionStateChanged pinnedDelegate =
                callback.MakePinnedDelegate(out GCHandle delegateHandle);
            subscriptionContext = new CallbackHandleWrapper(delegateHandle);

            EltadorResult result = _eltadorHandle.Api.Eltador_SetOnAreaSelectionStateChangedCallback(
                _eltadorHandle.Instance,
                pinnedDelegate);
            _eltadorHandle.HandleResult(result, nameof(SetOnAreaSelectionStateChangedCallback));

            return result;
        }

        /// <summary>
        /// Same ownership rule as the state-changed callback: the returned context keeps the
        /// delegate alive and is the caller's to dispose.
        /// </summary>
        public EltadorResult SetOnAreaSelectionChangedCallback(EltadorCallbackAreaSelectionChanged callback, out IDisposable subscriptionContext)
        {
            EltadorCallbackAreaSelectionChanged pinnedDelegate =
                callback.MakePinnedDelegate(out GCHandle delegateHandle);
            subscriptionContext = new CallbackHandleWrapper(delegateHandle);

            EltadorResult result = _eltadorHandle.Api.Eltador_SetOnAreaSelectionChangedCallback(
                _eltadorHandle.Instance,
                pinnedDelegate);
            _eltadorHandle.HandleResult(result, nameof(SetOnAreaSelectionChangedCallback));

            return result;
        }

        /// <summary>
        /// The width is forwarded without a range check, so zero or negative values are judged only
        /// by native code.
        /// </summary>
        public EltadorResult SetRectangleSelectionWidth(float width)
        {
            var result = _eltadorHandle.Api.Eltador_SetRectangleSelectionWidth(_eltadorHandle.Instance, width);
            _eltadorHandle.HandleResult(result, nameof(SetRectangleSelectionWidth));

            return result;
        }

        /// <summary>
        /// Returns a Task rather than a code; the immediate native code and the callback's outcome
        /// both end up inside the AssetDistributionResult.
        /// </summary>
        public Task<AssetDistributionResult> GenerateAssetDistributionAsync(
            MultiAssetPlacementDistributionType distributionType,
            uint[] placeholderModelIds,
            float density,
            bool applyRandomRotation)
        {
            // The native call reports its outcome twice: once as the immediate return value and
            // once later through the callback. This source carries the callback's outcome back to
            // the caller.
            var assetDistributionTask = new TaskCompletionSource<AssetDistributionResult>();
            // The callback captures this variable and reads it when it runs, so it sees the value
            // assigned from the native call below. For example, a callback that fires after the
            // call returned OK reports OK.
            EltadorResult result = EltadorResult.OK;
            // SetResult throws if the task is already complete, so this callback must be invoked
            // at most once per call.
            EltadorCallbackAssetDistributionGenerated callback =
                ((uint numInstances,
                    IntPtr modelIds, IntPtr transformations) =>
                {
                    // A zero count completes the task with null arrays rather than empty ones, so
                    // consumers must check for null.
                    if (numInstances == 0)
                    {
                        assetDistributionTask.SetResult(
                            new AssetDistributionResult(result, placeholderModelIds: null, placeholderTransformations: null));
                        return;
                    }

                    // Both native buffers hold numInstances entries. For example, 3 instances give
                    // 3 ids and 3 transformations, which are copied out before the callback
                    // returns.
                    var modelIdsArray = MarshallingHelper.MarshallToUintArray(numInstances, modelIds);
                    var transformationsArray =
                        MarshallingHelper.MarshallToStructArray<PlaceholderTransformation>(numInstances,
                            transformations);

                    assetDistributionTask.SetResult(
                        new AssetDistributionResult(result, modelIdsArray, transformationsArray));
                });

            // The pinned delegate, not the local lambda, is what native code receives, so only the
            // handle below keeps it reachable.
            EltadorCallbackAssetDistributionGenerated pinnedDelegate =
                callback.MakePinnedDelegate(out GCHandle delegateHandle);

            // The delegate must stay pinned until the callback has run. It is released either at
            // once on failure or after the task completes.
            var subscriptionContext = new CallbackHandleWrapper(delegateHandle);
            // Assigning here updates the variable the callback captured. A callback that runs
            // during this call, before the assignment, still reads the initial OK. The array
            // length is sent as the count, so the whole array is read.
            result = _eltadorHandle.Api.Eltador_GenerateAssetDistribution(
                _eltadorHandle.Instance,
                distributionType,
                (uint)placeholderModelIds.Length,
                placeholderModelIds,
                density,
                applyRandomRotation,
                0,
                pinnedDelegate);

            // HandleResult runs before the OK check, so a failure is logged or handled once here
            // and then returned inside the result.
            _eltadorHandle.HandleResult(result, nameof(GenerateAssetDistributionAsync));
            // When the call fails, the callback is not awaited. The pin is released at once and an
            // already-completed result carries the error code.
            if (result != EltadorResult.OK)
            {
                subscriptionContext.Dispose();
                // Task.FromResult gives an already-completed task, so awaiting callers continue at
                // once without any callback.
                return Task.FromResult(new AssetDistributionResult(result, placeholderModelIds: null, placeholderTransformations: null));
            }

            // The continuation releases the pinned delegate only after the result has been set,
            // which happens inside the callback itself.
            assetDistributionTask.Task.ContinueWith(_ =>
            {
                // Runs after any completion of the task, which in this method only happens through
                // SetResult in the callback.
                subscriptionContext.Dispose();
            });

            // The task's source was created without options, so awaiting continuations may run
            // synchronously on the thread that invokes the native callback.
            return assetDistributionTask.Task;
        }

        /// <summary>
        /// Same pinning rule: the context keeps the translation callback alive and must be disposed
        /// only after native updates stop.
        /// </summary>
        public EltadorResult SetGroupTranslationCallback(EltadorCallbackGroupTranslationUpdate callback,
            out IDisposable subscriptionContext)
        {
            EltadorCallbackGroupTranslationUpdate pinnedDelegate =
                callback.MakePinnedDelegate(out GCHandle delegateHandle);
            subscriptionContext = new CallbackHandleWrapper(delegateHandle);

            EltadorResult result = _eltadorHandle.Api.Eltador_SetGroupTranslationCallback(_eltadorHandle.Instance,
                pinnedDelegate);
            _eltadorHandle.HandleResult(result, nameof(SetGroupTranslationCallback));

            return result;
        }

        /// <summary>
        /// The group id is forwarded as is; the updates it triggers arrive through the callback set
        /// by SetGroupTranslationCallback.
        /// </summary>
        public EltadorResult EnterGroupTranslationMode(int groupId)
        {
            EltadorResult result = _eltadorHandle.Api.Eltador_EnterGroupTranslationMode(_eltadorHandle.Instance, groupId);
            _eltadorHandle.HandleResult(result, nameof(EnterGroupTranslationMode));

            return result;
        }

        public EltadorResult LeaveGroupTranslationMode()
        {
            EltadorResult result = _eltadorHandle.Api.Eltador_LeaveGroupTranslationMode(_eltadorHandle.Instance);
            _eltadorHandle.HandleResult(result, nameof(LeaveGroupTranslationMode));

            return result;
        }

        /// <summary>
        /// Kept separate from LeaveGroupTranslationMode at the managed level; the difference in
        /// effect is decided entirely by native code.
        /// </summary>
        public EltadorResult CancelGroupTranslation()
        {
            EltadorResult result = _eltadorHandle.Api.Eltador_CancelGroupTranslation(_eltadorHandle.Instance);
            _eltadorHandle.HandleResult(result, nameof(CancelGroupTranslation));

            return result;
        }

        /// <summary>
        /// Forwards the enum unchanged; the meaning of each direction is defined natively.
        /// </summary>
        public EltadorResult SetGroupTranslationDirection(GroupTranslationDirection direction)
        {
            EltadorResult result = _eltadorHandle.Api.Eltador_SetGroupTranslationDirection(_eltadorHandle.Instance, direction);
            _eltadorHandle.HandleResult(result, nameof(SetGroupTranslationDirection));

            return result;
        }

        /// <summary>
        /// The pivot is passed by value, so later changes to the caller's vector do not move the
        /// marker.
        /// </summary>
        public EltadorResult ShowGroupRotationMarker(vec3 rotationPivot)
        {
            EltadorResult result = _eltadorHandle.Api.Eltador_ShowGroupRotationMarker(_eltadorHandle.Instance, rotationPivot);
            _eltadorHandle.HandleResult(result, nameof(ShowGroupRotationMarker));

            return result;
        }

        /// <summary>
        /// Counterpart of ShowGroupRotationMarker; takes no arguments beyond the instance.
        /// </summary>
        public EltadorResult HideGroupRotationMarker()
        {
            EltadorResult result = _eltadorHandle.Api.Eltador_HideGroupRotationMarker(_eltadorHandle.Instance);
            _eltadorHandle.HandleResult(result, nameof(HideGroupRotationMarker));

            return result;
        }

        /// <summary>
        /// Unlike the other calls, no instance pointer is passed, so this is a standalone
        /// computation in the native library. The result still goes through HandleResult, and
        /// callers should check it before relying on the matrix.
        /// </summary>
        public EltadorResult ComposeTransformationMatrix(vec3 translation,
            vec3 rotation,
            vec3 scale,
            out mat4 transformation)
        {
            EltadorResult result = _eltadorHandle.Api.Eltador_ComposeTransformationMatrix(translation, rotation, scale,
                out transformation);
            _eltadorHandle.HandleResult(result, nameof(ComposeTransformationMatrix));

            return result;
        }

        /// <summary>
        /// Also instance-free. The three out vectors are filled by the native call; check the
        /// returned code before using them.
        /// </summary>
        public EltadorResult DecomposeTransformationMatrix(mat4 transformation,
            out vec3 translation,
            out vec3 rotation,
            out vec3 scale)
        {
            EltadorResult result = _eltadorHandle.Api.Eltador_DecomposeTransformationMatrix(transformation, out translation,
                out rotation,
                out scale);
            _eltadorHandle.HandleResult(result, nameof(DecomposeTransformationMatrix));

            return result;
        }

        /// <summary>
        /// Pairs with LeaveDragAreaSelectionMode; updates from this mode are delivered through
        /// SetOnDragSelectionUpdateCallback.
        /// </summary>
        public EltadorResult EnterDragAreaSelectionMode()
        {
            EltadorResult result = _eltadorHandle.Api.Eltador_EnterDragAreaSelectionMode(_eltadorHandle.Instance);
            _eltadorHandle.HandleResult(result, nameof(EnterDragAreaSelectionMode));

            return result;
        }

        /// <summary>
        /// Like every mode exit here, it only forwards to native code and reports the code.
        /// </summary>
        public EltadorResult LeaveDragAreaSelectionMode()
        {
            EltadorResult result = _eltadorHandle.Api.Eltador_LeaveDragAreaSelectionMode(_eltadorHandle.Instance);
            _eltadorHandle.HandleResult(result, nameof(LeaveDragAreaSelectionMode));

            return result;
        }

        /// <summary>
        /// Takes the same entity type, group and mask filters as SetOnEntityInteractionCallback,
        /// forwarded unchanged.
        /// </summary>
        public EltadorResult SetOnDragSelectionUpdateCallback(SceneEntityType entityType,
            int groupId,
            uint eventMask,
            EltadorCallbackOnUpdateDragAreaSelection onDragSelectionUpdated,
            out IDisposable subscriptionContext)
        {
            EltadorCallbackOnUpdateDragAreaSelection pinnedDelegate =
                onDragSelectionUpdated.MakePinnedDelegate(out GCHandle delegateHandle);
            subscriptionContext = new CallbackHandleWrapper(delegateHandle);

            // Registration may fail after the context was created, so the caller still disposes it
            // in that case.
            EltadorResult result = _eltadorHandle.Api.Eltador_SetOnDragSelectionUpdateCallback(
                _eltadorHandle.Instance,
                entityType,
                groupId,
                eventMask,
                pinnedDelegate);
            _eltadorHandle.HandleResult(result, nameof(SetOnDragSelectionUpdateCallback));

            return result;
        }

        /// <summary>
        /// Single-entity form. It wraps the pair in a one-element array and requests no per-entity
        /// results.
        /// </summary>
        private EltadorResult SetModelEntityHighlights(SetModelEntityHighlightsDelegate @delegate,
            uint modelId,
            uint instanceId,
            IVisualEffect visualEffect)
        {
            // out _ discards the results, which are null here because provideResultsPerEntry is
            // false and native code receives a null results pointer.
            return SetModelEntityHighlights(@delegate,
                new[] { new ModelEntityId(modelId, instanceId) },
                visualEffect, out _,
                provideResultsPerEntry: false);
        }

        /// <summary>
        /// All highlight paths end here. Validation comes first, then effect lookup and in-place
        /// width defaulting, then pinning, the native call inside try, and unpinning in finally.
        /// </summary>
        private EltadorResult SetModelEntityHighlights(SetModelEntityHighlightsDelegate @delegate,
            ModelEntityId[] modelEntityIds,
            IVisualEffect visualEffect,
            out EltadorResult[] resultsPerEntity,
            bool provideResultsPerEntry = true)
        {
            // A null or empty id list, a null effect, or a color component outside 0 to 1 is
            // rejected before anything is pinned. In that case the per-entity results are null.
            bool areParametersInvalid = modelEntityIds == null || modelEntityIds.Any() == false ||
                                        IsEffectInvalid(visualEffect);
            // Returns before HandleResult, so rejected input is never passed to the handle's
            // reporting.
            if (areParametersInvalid)
            {
                resultsPerEntity = null;
                return EltadorResult.INVALID_PARAMETER;
            }

            // Runs after validation, so visualEffect is non-null here; if it throws, nothing has
            // been pinned yet and no handle is left behind.
            var effectType = GetEffectType(visualEffect);

            // An outline width of zero is replaced with the default. The caller's effect object is
            // changed in place, so the new width stays on it after the call.
            if (visualEffect is IOutlineVisualEffect highlightEffect && highlightEffect.OutlineWidth == 0)
                highlightEffect.OutlineWidth = VisualEffectsConstants.DefaultOutlineWidth;

            // The effect object and the id array are pinned so that native code reads stable
            // addresses. Both are freed in the finally block even when HandleResult throws.
            GCHandle highlightParamsHandle =
                GCHandle.Alloc(visualEffect, GCHandleType.Pinned);
            // Pinning requires ModelEntityId to be blittable; GCHandle.Alloc with Pinned throws
            // ArgumentException for arrays of non-blittable types, and the same holds for the
            // effect object above.
            GCHandle modelEntitiesHandle =
                GCHandle.Alloc(modelEntityIds, GCHandleType.Pinned);

            // Validation ensured the array is non-empty, so element 0 exists and its address marks
            // the start of the contiguous id buffer.
            IntPtr modelEntitiesPointer = Marshal.UnsafeAddrOfPinnedArrayElement(modelEntityIds, 0);
            // These defaults, a null pointer, no array and an unallocated handle, stand for "no
            // per-entity results" when provideResultsPerEntry is false.
            IntPtr resultsPointer = IntPtr.Zero;
            int[] eltadorResults = null;
            GCHandle resultsPointerHandle = default;
            // Native code writes one int per entity into this buffer only when it is requested.
            // Otherwise it receives a null pointer.
            if (provideResultsPerEntry)
            {
                // One slot per id, zero-filled until native code writes into it; for 3 ids this is
                // int[3].
                eltadorResults = new int[modelEntityIds.Length];
                resultsPointerHandle = GCHandle.Alloc(eltadorResults, GCHandleType.Pinned);
                resultsPointer = Marshal.UnsafeAddrOfPinnedArrayElement(eltadorResults, 0);
            }

            try
            {
                // The count sent is the id array length, so native code must read exactly that
                // many ModelEntityId entries and write that many ints.
                EltadorResult result = @delegate(
                     _eltadorHandle.Instance,
                     (uint)modelEntityIds.Length,
                    modelEntitiesPointer,
                    effectType,
                    highlightParamsHandle.AddrOfPinnedObject(),
                     resultsPointer);
                // If HandleResult throws, the per-entity results are never converted, but the
                // finally block still unpins every buffer.
                _eltadorHandle.HandleResult(result, nameof(SetModelEntityHighlights));

                // Each raw int is cast to the result enum in the same order as the input ids.
                resultsPerEntity = provideResultsPerEntry ? eltadorResults.Select(r => (EltadorResult)r).ToArray() : null;

                return result;
            }
            finally
            {
                // After Free the GC may move these objects again, so native code must not keep
                // these addresses after the call returns.
                highlightParamsHandle.Free();
                modelEntitiesHandle.Free();
                // The results handle is only allocated when per-entity results were requested, so
                // it is checked before being freed.
                if (resultsPointerHandle.IsAllocated)
                    resultsPointerHandle.Free();
            }
        }

        /// <summary>
        /// Single-entity removal helper; it wraps the pair in a one-element array and discards
        /// per-entity results.
        /// </summary>
        private EltadorResult RemoveModelEntityHighlights(RemoveModelEntityHighlightsDelegate @delegate, uint modelId,
            uint instanceId)
        {
            return RemoveModelEntityHighlights(@delegate, new[] { new ModelEntityId(modelId, instanceId) },
                out _, provideResultsPerEntry: false);
        }

        /// <summary>
        /// Mirrors the highlight helper without an effect: validate, pin ids and an optional
        /// results buffer, call inside try, unpin in finally.
        /// </summary>
        private EltadorResult RemoveModelEntityHighlights(RemoveModelEntityHighlightsDelegate @delegate,
            ModelEntityId[] modelEntityIds,
            out EltadorResult[] resultsPerEntity,
            bool provideResultsPerEntry = true)
        {
            // Rejects a null or empty id list the same way the highlight path does. No effect is
            // involved here.
            if (modelEntityIds == null || modelEntityIds.Any() == false)
            {
                resultsPerEntity = null;
                return EltadorResult.INVALID_PARAMETER;
            }

            // This pin is released in the finally block below; if an exception occurs between here
            // and the try, it is not covered by that block.
            GCHandle modelEntitiesHandle =
                GCHandle.Alloc(modelEntityIds, GCHandleType.Pinned);

            // Non-empty input is guaranteed by the check above, so index 0 is valid.
            IntPtr modelEntitiesPointer = Marshal.UnsafeAddrOfPinnedArrayElement(modelEntityIds, 0);
            IntPtr resultsPointer = IntPtr.Zero;
            int[] eltadorResults = null;
            GCHandle resultsArrayHandle = default;
            if (provideResultsPerEntry)
            {
                eltadorResults = new int[modelEntityIds.Length];
                resultsArrayHandle = GCHandle.Alloc(eltadorResults, GCHandleType.Pinned);
                resultsPointer = Marshal.UnsafeAddrOfPinnedArrayElement(eltadorResults, 0);
            }

            try
            {
                // The count sent is the array length, matching the size of the pinned results
                // buffer when one is supplied.
                EltadorResult result = @delegate(
                    _eltadorHandle.Instance,
                    (uint)modelEntityIds.Length,
                    modelEntitiesPointer,
                    resultsPointer);
                _eltadorHandle.HandleResult(result, nameof(RemoveModelEntityHighlights));

                // Conversion keeps input order, so resultsPerEntity[i] reports the outcome for
                // modelEntityIds[i].
                resultsPerEntity = provideResultsPerEntry ? eltadorResults.Select(r => (EltadorResult)r).ToArray() : null;

                return result;
            }
            finally
            {
                // The results handle exists only when results were requested, which the
                // IsAllocated check reflects.
                modelEntitiesHandle.Free();
                if (resultsArrayHandle.IsAllocated)
                    resultsArrayHandle.Free();
            }
        }

        /// <summary>
        /// Color checks apply only to color and desaturated effects. Any other non-null effect type
        /// passes.
        /// </summary>
        private static bool IsEffectInvalid(IVisualEffect visualEffect)
        {
            // The pattern matches work on the concrete type, so an effect that is neither a
            // ColorEffect nor a DesaturatedEffect skips the color checks.
            return visualEffect == null ||
                   (visualEffect is ColorEffect colorEffect && IsInvalidColor(colorEffect.Color)) ||
                   (visualEffect is DesaturatedEffect desaturatedEffect && IsInvalidColor(desaturatedEffect.Color));
        }

        /// <summary>
        /// For example (1, 0.5, 0, 1.2) is invalid because 1.2 exceeds 1, while (0, 0, 0, 1) is
        /// valid. A NaN component passes, since both comparisons are false for NaN.
        /// </summary>
        private static bool IsInvalidColor(vec4 color)
        {
            // Every component, alpha included, must lie in the range 0 to 1 inclusive.
            return color.Any(c => c < 0 || c > 1);
        }

        /// <summary>
        /// inherit: false means an attribute on a base class is not found, so a subclass of an
        /// annotated effect needs its own VisualEffectAttribute.
        /// </summary>
        private static EntityVisualEffects GetEffectType(IVisualEffect visualEffect)
        {
            // Single throws unless the concrete effect type carries exactly one
            // VisualEffectAttribute. Any new effect class must therefore be annotated.
            return visualEffect.GetType().GetCustomAttributes(inherit: false).OfType<VisualEffectAttribute>().Single()
                .Effect;
        }

        /// <summary>
        /// Shape shared by the native set-highlight functions for models and placeholders, which
        /// lets one helper serve both through method-group conversion.
        /// </summary>
        private delegate EltadorResult SetModelEntityHighlightsDelegate(
            IntPtr eltadorInstance,
            uint numInstances,
            IntPtr modelInstances,
            EntityVisualEffects visualEffectType,
            IntPtr highlightParams,
            IntPtr results);

        /// <summary>
        /// Same as the set delegate without the effect type and parameters; the results pointer may
        /// be null when no per-entity results are requested.
        /// </summary>
        private delegate EltadorResult RemoveModelEntityHighlightsDelegate(
            IntPtr eltadorInstance,
            uint numInstances,
            IntPtr modelInstances,
            IntPtr results);
    }
}
