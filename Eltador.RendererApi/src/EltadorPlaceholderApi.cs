/*
 * Wraps the native placeholder calls of one renderer instance behind managed methods. Every method
 * reads the native function table and the instance from the shared handle, makes one native call
 * (two for nothing), passes the result code to the handle's HandleResult under the method's name,
 * and returns the code. The single-instance and transformation-only overloads build their input
 * and funnel into the batch overload that takes instance parameters. Geometry creation allocates
 * unmanaged parameters that live only for the duration of the native call. Callback registration
 * hands the caller an IDisposable built from the handle that MakePinnedDelegate produces.
 */
namespace Eltador.RendererApi
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using GlmSharp;
    using DataModel;
    using System.Runtime.InteropServices;

    internal class EltadorPlaceholderApi : IEltadorPlaceholderApi
    {
        private readonly IEltadorApiHandle _eltadorHandle;

        public EltadorPlaceholderApi(IEltadorApiHandle eltadorHandle)
        {
            _eltadorHandle = eltadorHandle;
        }

        public EltadorResult AddPlaceholderInstance(uint placeholderId, uint instanceId, PlaceholderTransformation transformation)
        {
            // A single placeholder becomes a one-element batch, for example (placeholderId 3,
            // instanceId 7) becomes one ModelEntityId(3, 7) paired with the transformation; the
            // per-instance result array is discarded, so only the overall code reaches the caller.
            return AddPlaceholderInstances(new (ModelEntityId, PlaceholderTransformation)[] { (new ModelEntityId(placeholderId, instanceId), transformation) }, out _);
        }

        public EltadorResult AddPlaceholderInstances(IEnumerable<(ModelEntityId, PlaceholderTransformation)> instances, out EltadorResult[] resultsPerInstance)
        {
            // Each entry starts from PlaceholderInstanceParams.CreateDefault() with only
            // Transformation replaced, so every other parameter keeps its default value.
            return AddPlaceholderInstances(instances.Select(t =>
            {
                var paramsManaged = PlaceholderInstanceParams.CreateDefault();
                paramsManaged.Transformation = t.Item2;
                return (t.Item1, paramsManaged);
            }), out resultsPerInstance);
        }

        public EltadorResult AddPlaceholderInstance(uint placeholderId, uint instanceId, PlaceholderInstanceParams @params)
        {
            // Same one-element batching as the transformation overload, with the caller's full
            // parameters passed through unchanged.
            return AddPlaceholderInstances(new (ModelEntityId, PlaceholderInstanceParams)[] { (new ModelEntityId(placeholderId, instanceId), @params) }, out _);
        }

        public EltadorResult AddPlaceholderInstances(IEnumerable<(ModelEntityId, PlaceholderInstanceParams)> instances,
            out EltadorResult[] resultsPerInstance)
        {
            // The instances sequence is enumerated three times: once for the count and once each
            // for the ids and the params. A lazy sequence, such as the one the transformation
            // overload builds, is re-run on every pass and must yield the same items in the same
            // order each time.
            resultsPerInstance = new EltadorResult[instances.Count()];
            // Ids and parameters go across as two parallel arrays taken from the same sequence, so
            // index i of each refers to the same instance. The result array is sized to the same
            // count and passed along with it.
            var r = _eltadorHandle.Api.Eltador_AddPlaceholderInstances(_eltadorHandle.Instance,
                (uint)resultsPerInstance.Length,
                instances.Select(t => t.Item1).ToArray(),
                instances.Select(t => t.Item2).ToArray(),
                resultsPerInstance);

            _eltadorHandle.HandleResult(r, nameof(AddPlaceholderInstances));
            return r;
        }

        public EltadorResult CreatePlaceholderModel(uint placeholderId, PlaceholderData placeholderData)
        {
            // Allocate returns the native geometry parameters together with the action that
            // releases them. Both must stay paired, because the parameters are only valid until
            // freeAction runs.
            var placeholderGeometryParams = PlaceholderGeometryParams.Allocate(placeholderData, out var freeAction);
            try
            {
                var r = _eltadorHandle.Api.Eltador_CreatePlaceholderModel(
                    _eltadorHandle.Instance, placeholderId, placeholderGeometryParams);
                _eltadorHandle.HandleResult(r, nameof(CreatePlaceholderModel));
                return r;
            }
            finally
            {
                // This runs after the native call returns or throws, and also when HandleResult
                // throws, so the allocated parameters never outlive the call.
                freeAction();
            }
        }

        public EltadorResult RemoveAllPlaceholders()
        {
            var r = _eltadorHandle.Api.Eltador_RemoveAllPlaceholders(_eltadorHandle.Instance);
            _eltadorHandle.HandleResult(r, nameof(RemoveAllPlaceholders));
            return r;
        }

        public EltadorResult RemovePlaceholderInstance(uint placeholderId, uint instanceId)
        {
            // Removing one instance is sent as a batch of one with null in place of a per-instance
            // result array, so only the overall code comes back.
            var r = _eltadorHandle.Api.Eltador_RemovePlaceholderInstances(_eltadorHandle.Instance, 1,
                new[] { new ModelEntityId(placeholderId, instanceId) }, null);
            _eltadorHandle.HandleResult(r, nameof(RemovePlaceholderInstance));
            return r;
        }

        public EltadorResult RemovePlaceholderInstances(IEnumerable<ModelEntityId> instances, out EltadorResult[] resultsPerInstance)
        {
            resultsPerInstance = new EltadorResult[instances.Count()];
            // The count, the id array and the result array all come from the same enumeration
            // order, so each entry in resultsPerInstance lines up with the id at the same
            // position.
            var r = _eltadorHandle.Api.Eltador_RemovePlaceholderInstances(_eltadorHandle.Instance, (uint)resultsPerInstance.Length, instances.ToArray(), resultsPerInstance);
            _eltadorHandle.HandleResult(r, nameof(RemovePlaceholderInstances));
            return r;
        }

        public EltadorResult RemovePlaceholderModel(uint placeholderId)
        {
            var r = _eltadorHandle.Api.Eltador_RemovePlaceholderModel(_eltadorHandle.Instance, placeholderId);
            _eltadorHandle.HandleResult(r, nameof(RemovePlaceholderModel));
            return r;
        }

        public EltadorResult SetMinimalPlaceholderScale(float minimalScale)
        {
            var r = _eltadorHandle.Api.Eltador_SetMinimalPlaceholderScale(_eltadorHandle.Instance, minimalScale);
            _eltadorHandle.HandleResult(r, nameof(SetMinimalPlaceholderScale));
            return r;
        }

        public EltadorResult SetPlaceholderRotationSnapping(float snappingAngle)
        {
            var r = _eltadorHandle.Api.Eltador_SetPlaceholderRotationSnapping(_eltadorHandle.Instance, snappingAngle);
            _eltadorHandle.HandleResult(r, nameof(SetPlaceholderRotationSnapping));
            return r;
        }

        public EltadorResult SetOnPlaceholderTransformationStatusChangedCallback(
            EltadorAPI.EltadorCallbackPlaceholderTransformationStatusChanged callback, out IDisposable subscriptionContext)
        {
            // The handle produced for the callback is wrapped and handed back as
            // subscriptionContext, which leaves its lifetime in the caller's hands; the delegate
            // passed to the native side is the original callback.
            callback.MakePinnedDelegate(out var handle);
            subscriptionContext = new CallbackHandleWrapper(handle);
            var r = _eltadorHandle.Api.Eltador_SetOnPlaceholderTransformationStatusChangedCallback(_eltadorHandle.Instance, callback);
            _eltadorHandle.HandleResult(r, nameof(SetOnPlaceholderTransformationStatusChangedCallback));
            return r;
        }

        public EltadorResult SetOnPlaceholderTransformedCallback(EltadorAPI.EltadorCallbackPlaceholderTransformed callback,
            out IDisposable subscriptionContext)
        {
            callback.MakePinnedDelegate(out var handle);
            subscriptionContext = new CallbackHandleWrapper(handle);
            var r = _eltadorHandle.Api.Eltador_SetOnPlaceholderTransformedCallback(_eltadorHandle.Instance, callback);
            _eltadorHandle.HandleResult(r, nameof(SetOnPlaceholderTransformedCallback));
            return r;
        }

        public EltadorResult EnterPlaceholderEditMode(uint placeholderId, uint instanceId,
            PlaceholderEditKind editKind)
        {
            var r = _eltadorHandle.Api.Eltador_EnterPlaceholderEditMode(_eltadorHandle.Instance,
                placeholderId, instanceId, editKind);
            _eltadorHandle.HandleResult(r, nameof(EnterPlaceholderEditMode));
            return r;
        }

        public EltadorResult LeavePlaceholderEditMode()
        {
            var r = _eltadorHandle.Api.Eltador_LeavePlaceholderEditMode(_eltadorHandle.Instance);
            _eltadorHandle.HandleResult(r, nameof(LeavePlaceholderEditMode));
            return r;
        }

        public EltadorResult GetPlaceholderTransformation(
            uint placeholderId, uint instanceId,
            out mat4 transformation)
        {
            // The native call fills the mat4 directly through the out parameter; the caller should
            // check the returned code before trusting the matrix.
            var r = _eltadorHandle.Api.Eltador_GetPlaceholderTransformation(_eltadorHandle.Instance,
                placeholderId, instanceId, out transformation);
            _eltadorHandle.HandleResult(r, nameof(GetPlaceholderTransformation));
            return r;
        }

        public EltadorResult CancelCurrentPlaceholderTransformation(mat4 transformationToSet)
        {
            var r = _eltadorHandle.Api.Eltador_CancelCurrentPlaceholderTransformation(_eltadorHandle.Instance,
                transformationToSet);
            _eltadorHandle.HandleResult(r, nameof(CancelCurrentPlaceholderTransformation));
            return r;
        }
    }
}
