/*
 * Forwards world-editing calls for one renderer instance to native code. Each method calls the
 * matching Api function with the handle's Instance, checks the code through HandleResult under its
 * own name, and returns it. Overloads that take managed model data first build native parameter
 * structs, then delegate to the struct overloads, and release the structs afterwards. UpdateWorld
 * also wires a completion callback that requests a fresh handle to check the callback's code
 * before the user callback runs. The batch methods turn sequences into parallel arrays and return
 * a per-entry result array.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Eltador.RendererApi.DataModel;
using static Eltador.RendererApi.EltadorAPI;

namespace Eltador.RendererApi
{
    /// <remarks>
    /// <see cref="EltadorWorldApi"/> does not own the Eltador handle, hence it does not implement a <see cref="Dispose(bool)"/> method.
    /// </remarks>
    internal class EltadorWorldApi : IEltadorWorldApi
    {
        private readonly IEltadorApiHandle _eltadorHandle;
        /// <summary>
        /// Factory for a new handle. It is used only inside the UpdateWorld callback, where the
        /// result is checked through a handle that is disposed before the user callback runs.
        /// </summary>
        private readonly Func<IEltadorApiHandle> _apiHandleRequestFunc;


        public EltadorWorldApi(IEltadorApiHandle eltadorHandle, Func<IEltadorApiHandle> apiHandleRequestFunc)
        {
            this._eltadorHandle = eltadorHandle;
            this._apiHandleRequestFunc = apiHandleRequestFunc;
        }

        /// <summary>
        /// BeginUpdateWorld and EndUpdateWorld only forward to native code; nothing here enforces
        /// that they are called in pairs.
        /// </summary>
        public EltadorResult BeginUpdateWorld()
        {
            var result = _eltadorHandle.Api.Eltador_BeginUpdateWorld(_eltadorHandle.Instance);
            _eltadorHandle.HandleResult(result, nameof(BeginUpdateWorld));
            return result;
        }

        public EltadorResult EndUpdateWorld()
        {
            var result = _eltadorHandle.Api.Eltador_EndUpdateWorld(_eltadorHandle.Instance);
            _eltadorHandle.HandleResult(result, nameof(EndUpdateWorld));
            return result;
        }

        public EltadorResult UpdateWorld(EltadorCallbackProc onUpdate = null)
        {
            // The lambda is wrapped in an EltadorCallbackProc and pinned before it is handed to
            // native code, so the managed delegate stays reachable while native code may still
            // call it.
            var result = _eltadorHandle.Api.Eltador_UpdateWorld(_eltadorHandle.Instance, new EltadorCallbackProc(returnCode =>
            {
                // The user callback might call methods on the renderer as well; however, we need to
                // dispose the handle BEFORE executing the user callback for update synchronization purposes...
                using (var apiHandle = _apiHandleRequestFunc.Invoke())
                {
                    // The request function may return null; the check is then skipped, and a using
                    // block over null disposes nothing. The int code is cast to EltadorResult for
                    // HandleResult.
                    apiHandle?.HandleResult((EltadorResult)returnCode, "Callback from UpdateWorld");
                }
                // This runs only after the handle above is disposed, and it receives the raw int
                // code rather than the cast value; a null onUpdate is skipped.
                onUpdate?.Invoke(returnCode);
            }).MakePinnedDelegate());
            // This checks the code that the native call returns immediately; the callback's own
            // code is checked separately when native code invokes it.
            _eltadorHandle.HandleResult(result, nameof(UpdateWorld));
            return result;
        }

        public EltadorResult ClearWorld()
        {
            var result = _eltadorHandle.Api.Eltador_ClearWorld(_eltadorHandle.Instance);
            _eltadorHandle.HandleResult(result, nameof(ClearWorld));
            return result;
        }

        public EltadorResult CreateModelFromGeometry(int modelDataId, in ModelGeometryParams modelGeometryParams)
        {
            var result = _eltadorHandle.Api.Eltador_CreateModelFromGeometry(_eltadorHandle.Instance, modelDataId, modelGeometryParams);
            _eltadorHandle.HandleResult(result, nameof(CreateModelFromGeometry));
            return result;
        }

        public EltadorResult CreateModelFromGeometry(int modelDataId, ModelData modelData)
        {
            // Allocate converts the managed model into a native parameter struct and hands back a
            // cleanup action for what it built.
            var modelGeometryParams = ModelGeometryParams.Allocate(modelData, out var cleanupAction);

            try
            {
                // This binds to the in-struct overload above, which makes the native call and
                // checks the result.
                return CreateModelFromGeometry(modelDataId, modelGeometryParams);
            }
            finally
            {
                // The finally block runs the cleanup whether the native call returns or throws.
                cleanupAction();
            }
        }
        
        public EltadorResult CreateModelFromGeometryExtended(int modelDataId, in ModelGeometryParamsExtended modelGeometryParamsExtended)
        {
            var result = _eltadorHandle.Api.Eltador_CreateModelFromGeometryExtended(_eltadorHandle.Instance, modelDataId, modelGeometryParamsExtended);
            _eltadorHandle.HandleResult(result, nameof(CreateModelFromGeometryExtended));
            return result;
        }

        public EltadorResult CreateModelFromGeometryExtended(int modelDataId, ExtendedModelData extendedModelData)
        {
            // Same allocate, call and clean-up sequence as CreateModelFromGeometry, using the
            // extended struct.
            var modelGeometryParams = ModelGeometryParamsExtended.Allocate(extendedModelData, out var cleanupAction);

            try
            {
                return CreateModelFromGeometryExtended(modelDataId, modelGeometryParams);
            }
            finally
            {
                cleanupAction();
            }
        }

        public EltadorResult CreateModelFromRpcData(int modelDataId, in ModelRpcParams modelRpcParams)
        {
            var result = _eltadorHandle.Api.Eltador_CreateModelFromRPCData(_eltadorHandle.Instance, modelDataId, modelRpcParams);
            _eltadorHandle.HandleResult(result, nameof(CreateModelFromRpcData));
            return result;
        }

        public EltadorResult CreateModelFromRpcData(int modelDataId, RpcData rpcData)
        {
            // Unlike the geometry overloads, no cleanup action is involved; the converted struct
            // is passed straight to the struct overload.
            var modelRpcParams = ModelRpcParams.FromRpcData(rpcData);
            return CreateModelFromRpcData(modelDataId, modelRpcParams);
        }

        public EltadorResult CreateModelFromAssetFile(int modelDataId, string filename)
        {
            var result = _eltadorHandle.Api.Eltador_CreateModelFromAssetFile(_eltadorHandle.Instance, modelDataId, filename);
            _eltadorHandle.HandleResult(result, nameof(CreateModelFromAssetFile));
            return result;
        }

        public EltadorResult AddModelInstance(int modelDataId, int modelInstanceId, in ModelInstanceParams modelInstanceParams)
        {
            var result = _eltadorHandle.Api.Eltador_AddModelInstance(_eltadorHandle.Instance, modelDataId, modelInstanceId, modelInstanceParams);
            _eltadorHandle.HandleResult(result, nameof(AddModelInstance));
            return result;
        }

        public EltadorResult AddModelInstances(IEnumerable<(ModelEntityId ID, ModelInstanceParams Params)> instances, out EltadorResult[] resultsPerInstance)
        {
            // The sequence is enumerated three times (Count and two Select calls), so it must
            // yield the same items in the same order each time. For example, three tuples give a
            // three-slot result array and two three-element input arrays.
            resultsPerInstance = new EltadorResult[instances.Count()];
            // IDs and parameters are split into two parallel arrays of equal length, and the count
            // passed is the result array's length. Native code receives resultsPerInstance to hold
            // one code per instance, while the returned value is the overall code.
            var result = _eltadorHandle.Api.Eltador_AddModelInstances(_eltadorHandle.Instance, (uint)resultsPerInstance.Length, instances.Select(t => t.ID).ToArray(), instances.Select(t=>t.Params).ToArray(), resultsPerInstance);
            _eltadorHandle.HandleResult(result, nameof(AddModelInstances));
            return result;
        }

        public EltadorResult RemoveModelInstance(int modelDataId, int modelInstanceId)
        {
            var result = _eltadorHandle.Api.Eltador_RemoveModelInstance(_eltadorHandle.Instance, modelDataId, modelInstanceId);
            _eltadorHandle.HandleResult(result, nameof(RemoveModelInstance));
            return result;
        }

        public EltadorResult RemoveModelInstances(IEnumerable<ModelEntityId> instances, out EltadorResult[] resultsPerInstance)
        {
            // The array is sized from the sequence, which ToArray enumerates again, so both
            // enumerations must yield the same items. An empty sequence gives a zero count and
            // empty arrays.
            resultsPerInstance= new EltadorResult[instances.Count()];
            var result = _eltadorHandle.Api.Eltador_RemoveModelInstances(_eltadorHandle.Instance, (uint)resultsPerInstance.Length, instances.ToArray(), resultsPerInstance);
            _eltadorHandle.HandleResult(result, nameof(RemoveModelInstances));
            return result;
        }

        public EltadorResult RemoveModel(int modelDataId)
        {
            var result = _eltadorHandle.Api.Eltador_RemoveModel(_eltadorHandle.Instance, modelDataId);
            _eltadorHandle.HandleResult(result, nameof(RemoveModel));
            return result;
        }

        public EltadorResult RemoveAllMaterials()
        {
            var result = _eltadorHandle.Api.Eltador_RemoveAllMaterials(_eltadorHandle.Instance);
            _eltadorHandle.HandleResult(result, nameof(RemoveAllMaterials));
            return result;
        }

        public EltadorResult AddMaterial(int uniqueId, in MaterialParameter mparams, in TextureParams texParams)
        {
            var result = _eltadorHandle.Api.Eltador_AddMaterial(_eltadorHandle.Instance, uniqueId, mparams, texParams);
            _eltadorHandle.HandleResult(result, nameof(AddMaterial));
            return result;
        }

        public EltadorResult RemoveMaterial(int uniqueId)
        {
            var result = _eltadorHandle.Api.Eltador_RemoveMaterial(_eltadorHandle.Instance, uniqueId);
            _eltadorHandle.HandleResult(result, nameof(RemoveMaterial));
            return result;
        }

        public EltadorResult AddLight(int lightEltadorId, in LightParams lightParams)
        {
            var result = _eltadorHandle.Api.Eltador_AddLight(_eltadorHandle.Instance, lightEltadorId, lightParams);
            _eltadorHandle.HandleResult(result, nameof(AddLight));
            return result;
        }

        public EltadorResult RemoveLight(int lightEltadorId)
        {
            var result = _eltadorHandle.Api.Eltador_RemoveLight(_eltadorHandle.Instance, lightEltadorId);
            _eltadorHandle.HandleResult(result, nameof(RemoveLight));
            return result;
        }

        public EltadorResult RemoveAllSoundSources()
        {
            var result = _eltadorHandle.Api.Eltador_RemoveAllSoundSources(_eltadorHandle.Instance);
            _eltadorHandle.HandleResult(result, nameof(RemoveAllSoundSources));
            return result;
        }

        public EltadorResult AddSoundSource(SoundSourceParams soundSourceParams)
        {
            var result = _eltadorHandle.Api.Eltador_AddSoundSource(_eltadorHandle.Instance, soundSourceParams);
            _eltadorHandle.HandleResult(result, nameof(AddSoundSource));
            return result;
        }

        public EltadorResult UpdateSoundSource(SoundSourceParams soundSourceParams)
        {
            var result = _eltadorHandle.Api.Eltador_UpdateSoundSource(_eltadorHandle.Instance, soundSourceParams);
            _eltadorHandle.HandleResult(result, nameof(UpdateSoundSource));
            return result;
        }

        public EltadorResult RemoveSoundSource(int id)
        {
            var result = _eltadorHandle.Api.Eltador_RemoveSoundSource(_eltadorHandle.Instance, id);
            _eltadorHandle.HandleResult(result, nameof(RemoveSoundSource));
            return result;
        }

        /// <summary>
        /// The frame count is forwarded unchanged; any waiting happens inside the native call.
        /// </summary>
        public EltadorResult WaitForNumFramesRendered(ulong numFrames)
        {
            var result = _eltadorHandle.Api.Eltador_WaitForNumFramesRendered(_eltadorHandle.Instance, numFrames);
            _eltadorHandle.HandleResult(result, nameof(WaitForNumFramesRendered));
            return result;
        }

        #region (Conditionally) Deprecated Methods

        /// <summary>
        /// Explicit interface members forward to the public overloads. The simple name inside binds
        /// to the public class member, so the call does not recurse; this region holds six such
        /// forwards.
        /// </summary>
        EltadorResult IEltadorWorldApi.CreateModelFromGeometry(int modelDataId, in ModelGeometryParams modelGeometryParams)
        {
            return CreateModelFromGeometry(modelDataId, modelGeometryParams);
        }

        EltadorResult IEltadorWorldApi.CreateModelFromGeometryExtended(int modelDataId, in ModelGeometryParamsExtended modelGeometryParamsExtended)
        {
            return CreateModelFromGeometryExtended(modelDataId, modelGeometryParamsExtended);
        }

        EltadorResult IEltadorWorldApi.CreateModelFromRpcData(int modelDataId, in ModelRpcParams modelRpcParams)
        {
            return CreateModelFromRpcData(modelDataId, modelRpcParams);
        }

        EltadorResult IEltadorWorldApi.AddModelInstance(int modelDataId, int modelInstanceId, in ModelInstanceParams modelInstanceParams)
        {
            return AddModelInstance(modelDataId, modelInstanceId, modelInstanceParams);
        }

        EltadorResult IEltadorWorldApi.AddMaterial(int uniqueId, in MaterialParameter mparams, in TextureParams texParams)
        {
            return AddMaterial(uniqueId, mparams, texParams);
        }

        EltadorResult IEltadorWorldApi.AddLight(int lightEltadorId, in LightParams lightParams)
        {
            return AddLight(lightEltadorId, lightParams);
        }

        #endregion
    }
}
