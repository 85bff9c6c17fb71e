/*
 * Implements the IEltadorApiNative members that do not map one to one onto EltadorNativeApi. It
 * supplies the lazily created API handle to the library-wide calls and casts signed ids to uint.
 * It also adapts callbacks to the extended native signatures and pins the strings of material,
 * light and sound parameters for the length of each call. Callback wrappers and the API handle
 * live in instance fields, so each NativeApiInterface object owns its own.
 */
using System.Runtime.InteropServices;
using System.Text;

using GlmSharp;

namespace Eltador.RendererApi;

public static partial class EltadorNativeApi
{
    /// <summary>
    /// The members of <see cref="IEltadorApiNative"/> whose form differs from the handle based
    /// entry points: ids are signed there, strings of the parameter structs are pinned here into
    /// their _Ptr forms, and the library-wide calls take the API handle, which is made on first use
    /// with Eltador_InitializeApi and kept for the life of the process.
    /// </summary>
    private partial class NativeApiInterface
    {
        /// <summary>
        /// Guards the one-time creation of _apiInstance.
        /// </summary>
        private readonly object _apiInstanceLock = new object();
        /// <summary>
        /// Zero until Eltador_InitializeApi has succeeded; after that it never changes.
        /// </summary>
        private nint _apiInstance;

        /// <summary>
        /// Wrappers handed to the renderer as callbacks; kept here so they stay reachable for as long
        /// as the renderer may call them.
        /// </summary>
        private EltadorAPI.EltadorCallbackOnCloseExt _onCloseExt;
        /// <summary>
        /// This field and _onCloseExt are both replaced on every call of
        /// Eltador_Initialize_From_Plugin.
        /// </summary>
        private EltadorAPI.EltadorCallbackProcRendererErrorExt _onRendererErrorExt;
        /// <summary>
        /// Holds the wrapper passed to the native registration, typed with the lighting status
        /// delegate that the native call expects.
        /// </summary>
        private EltadorAPI.EltadorCallbackRayTracedLightingStatusChange _onRayTracedSunShadowsStatusChange;

        private nint ApiInstance
        {
            get
            {
                // The lock ensures that concurrent first reads call Eltador_InitializeApi only
                // once.
                lock (_apiInstanceLock)
                {
                    if (_apiInstance == 0)
                    {
                        var result = EltadorNativeApi.Eltador_InitializeApi(null, out var apiInstance);
                        if (EltadorAPI.IsError(result))
                        {
                            // The field stays zero on failure, so the next read tries the
                            // initialization again.
                            throw new EltadorInitializationException(result, "Error on Eltador API initialize");
                        }
                        _apiInstance = apiInstance;
                    }
                    return _apiInstance;
                }
            }
        }

        /// <summary>
        /// The handle based library starts the renderer headless here; the window comes from
        /// <see cref="EltadorNativeWindowApi"/>. The working directory is the renderer's base path.
        /// </summary>
        EltadorResult IEltadorApiNative.Eltador_Initialize_From_Plugin(string workingDirectory, out nint eltadorInstance,
                                                                      EltadorAPI.EltadorCallbackProc onClose,
                                                                      EltadorAPI.EltadorCallbackProcRendererError onRendererError,
                                                                      bool standalone, bool enableRpc, WindowMode windowMode,
                                                                      string[] preInitCommands, int numOfPreInitCommands)
        {
            // The extended callbacks carry a second argument that the plug-in delegates have no
            // place for, so it is dropped. A null callback stays null instead of becoming a
            // wrapper.
            _onCloseExt = onClose == null ? null : (returnCode, _) => onClose(returnCode);
            _onRendererErrorExt = onRendererError == null ? null : (errorState, _) => onRendererError(errorState);
            // The handle from ApiInstance is created here at the latest, before the headless
            // renderer starts.
            return EltadorNativeApi.Eltador_Initialize_Headless(ApiInstance, workingDirectory, null, out eltadorInstance,
                                                                _onCloseExt, _onRendererErrorExt, 0,
                                                                preInitCommands, numOfPreInitCommands);
        }

        EltadorResult IEltadorApiNative.Eltador_RegisterOnRayTracedSunShadowsStatusChange(nint eltadorInstance, EltadorAPI.EltadorCallbackRayTracedSunShadowsStatusChange onRayTracedSunShadowsStatusChange)
        {
            // The native status arrives as a different enum type and is converted through its int
            // value, so both enums must keep the same numbering.
            _onRayTracedSunShadowsStatusChange = onRayTracedSunShadowsStatusChange == null
                ? null
                : status => onRayTracedSunShadowsStatusChange((RayTracedSunShadowStatusChange)(int)status);
            // The renderer receives the stored wrapper, not the caller's delegate.
            return EltadorNativeApi.Eltador_RegisterOnRayTracedSunShadowsStatusChange(eltadorInstance, _onRayTracedSunShadowsStatusChange);
        }

        /// <summary>
        /// The library-wide calls below differ from the native ones only by the API handle passed
        /// as the first argument.
        /// </summary>
        EltadorResult IEltadorApiNative.Eltador_GetVersion(StringBuilder version, ulong maxLength) => EltadorNativeApi.Eltador_GetVersion(ApiInstance, version, maxLength);
        EltadorResult IEltadorApiNative.Eltador_GetVersionWithBuild(StringBuilder version, ulong maxLength) => EltadorNativeApi.Eltador_GetVersionWithBuild(ApiInstance, version, maxLength);
        EltadorResult IEltadorApiNative.Eltador_GetLogDirectory(StringBuilder path, ulong maxLength) => EltadorNativeApi.Eltador_GetLogDirectory(ApiInstance, path, maxLength);
        EltadorResult IEltadorApiNative.Eltador_GetSupportedGPUFeatureFlags(out GpuFeatureFlags gpuFeatureFlags) => EltadorNativeApi.Eltador_GetSupportedGPUFeatureFlags(ApiInstance, out gpuFeatureFlags);
        EltadorResult IEltadorApiNative.Eltador_QueryGPUInformation(int arraySize, GpuInformation[] gpuInfo, out uint numGpus, out uint selectedGpuIndex) => EltadorNativeApi.Eltador_QueryGPUInformation(ApiInstance, arraySize, gpuInfo, out numGpus, out selectedGpuIndex);
        /// <summary>
        /// The vectors are by-value parameters, so the refs point at these local copies and the
        /// caller's values cannot change.
        /// </summary>
        EltadorResult IEltadorApiNative.Eltador_ComposeTransformationMatrix(vec3 translation, vec3 rotation, vec3 scale, out mat4 transformation) => EltadorNativeApi.Eltador_ComposeTransformationMatrix(ApiInstance, ref translation, ref rotation, ref scale, out transformation);
        EltadorResult IEltadorApiNative.Eltador_DecomposeTransformationMatrix(mat4 transformation, out vec3 translation, out vec3 rotation, out vec3 scale) => Eltador_DecomposeTransformationMatrix(ApiInstance, transformation, out translation, out rotation, out scale);
        EltadorResult IEltadorApiNative.Eltador_ConvertToPng(byte[] imageBytes, int bytesCount, out nint convertedImageBytes, out int convertedImageBytesCount) => EltadorNativeApi.Eltador_ConvertToPng(ApiInstance, imageBytes, bytesCount, out convertedImageBytes, out convertedImageBytesCount);
        BumpMapKind IEltadorApiNative.Eltador_DetectBumpMapType(string filename) => EltadorNativeApi.Eltador_DetectBumpMapType(ApiInstance, filename);
        BumpMapKind IEltadorApiNative.Eltador_DetectBumpMapTypeFromBuffer(byte[] imageBytes, int bytesCount, string mimeType) => EltadorNativeApi.Eltador_DetectBumpMapTypeFromBuffer(ApiInstance, imageBytes, bytesCount, mimeType);
        bool IEltadorApiNative.Eltador_ValidateSkyboxFile(string fileName) => EltadorNativeApi.Eltador_ValidateSkyboxFile(ApiInstance, fileName);
        EltadorResult IEltadorApiNative.Eltador_ExtractSkyboxParameters(string filename, out EltadorAPI.SkyboxParams skyboxParams) => EltadorNativeApi.Eltador_ExtractSkyboxParameters(ApiInstance, filename, out skyboxParams);
        VideoCheckResult IEltadorApiNative.Eltador_CheckVideoTextureSupport(string videoPath) => EltadorNativeApi.Eltador_CheckVideoTextureSupport(ApiInstance, videoPath);
        EltadorResult IEltadorApiNative.Eltador_GenerateVideoThumbnail(string videoPath, string thumbnailOutputPath) => EltadorNativeApi.Eltador_GenerateVideoThumbnail(ApiInstance, videoPath, thumbnailOutputPath);

        /// <summary>
        /// Ids are cast to uint, which keeps their bits: in an unchecked context, -1 arrives as
        /// 4294967295.
        /// </summary>
        EltadorResult IEltadorApiNative.Eltador_CreateModelFromGeometry(nint eltadorInstance, int modelDataId, in ModelGeometryParams modelGeometryParams) => EltadorNativeApi.Eltador_CreateModelFromGeometry(eltadorInstance, (uint)modelDataId, modelGeometryParams);
        EltadorResult IEltadorApiNative.Eltador_CreateModelFromGeometryExtended(nint eltadorInstance, int modelDataId, in ModelGeometryParamsExtended modelGeometryParamsExtended) => EltadorNativeApi.Eltador_CreateModelFromGeometryExtended(eltadorInstance, (uint)modelDataId, in modelGeometryParamsExtended);
        EltadorResult IEltadorApiNative.Eltador_CreateModelFromRPCData(nint eltadorInstance, int modelDataId, in ModelRpcParams rpcDataParams) => EltadorNativeApi.Eltador_CreateModelFromRPCData(eltadorInstance, (uint)modelDataId, rpcDataParams);
        /// <summary>
        /// The interface has no family class parameter, so asset files are always loaded with
        /// FamilyClass.UNDEFINED.
        /// </summary>
        EltadorResult IEltadorApiNative.Eltador_CreateModelFromAssetFile(nint eltadorInstance, int modelDataId, string filename) => EltadorNativeApi.Eltador_CreateModelFromAssetFile(eltadorInstance, (uint)modelDataId, filename, FamilyClass.UNDEFINED);
        EltadorResult IEltadorApiNative.Eltador_AddModelInstance(nint eltadorInstance, int modelDataId, int modelInstanceId, in ModelInstanceParams modelInstanceParams) => EltadorNativeApi.Eltador_AddModelInstance(eltadorInstance, (uint)modelDataId, (uint)modelInstanceId, in modelInstanceParams);
        EltadorResult IEltadorApiNative.Eltador_RemoveModelInstance(nint eltadorInstance, int modelDataId, int instanceId) => EltadorNativeApi.Eltador_RemoveModelInstance(eltadorInstance, (uint)modelDataId, (uint)instanceId);
        EltadorResult IEltadorApiNative.Eltador_RemoveModel(nint eltadorInstance, int modelDataId) => EltadorNativeApi.Eltador_RemoveModel(eltadorInstance, (uint)modelDataId);
        EltadorResult IEltadorApiNative.Eltador_RemoveMaterial(nint eltadorInstance, int uniqueId) => EltadorNativeApi.Eltador_RemoveMaterial(eltadorInstance, (uint)uniqueId);
        EltadorResult IEltadorApiNative.Eltador_RemoveLight(nint eltadorInstance, int uniqueId) => EltadorNativeApi.Eltador_RemoveLight(eltadorInstance, (uint)uniqueId);

        unsafe EltadorResult IEltadorApiNative.Eltador_AddMaterial(nint eltadorInstance, int uniqueId, in MaterialParameter mparams, in TextureParams texParams)
        {
            // Utf8 turns each file name into zero terminated UTF-8 bytes, so "a.png" becomes six
            // bytes, the last one zero. Pinning a null array gives a null pointer, which leaves
            // that slot without a file.
            fixed (byte* diffuse = Utf8(texParams.DiffuseTexture.File), bump = Utf8(texParams.BumpTexture.File),
                   roughness = Utf8(texParams.RoughnessTexture.File), mask = Utf8(texParams.MaskTexture.File))
            {
                // The pointers are valid only inside this fixed block, so texParamsPtr must not be
                // kept past the native call.
                var texParamsPtr = new TextureParams_Ptr
                {
                    DiffuseTexture = new TextureSlotParams_Ptr(texParams.DiffuseTexture, diffuse),
                    BumpTexture = new TextureSlotParams_Ptr(texParams.BumpTexture, bump),
                    RoughnessTexture = new TextureSlotParams_Ptr(texParams.RoughnessTexture, roughness),
                    MaskTexture = new TextureSlotParams_Ptr(texParams.MaskTexture, mask)
                };
                return EltadorNativeApi.Eltador_AddMaterial(eltadorInstance, (uint)uniqueId, in mparams, in texParamsPtr);
            }
        }

        unsafe EltadorResult IEltadorApiNative.Eltador_AddLight(nint eltadorInstance, int uniqueId, in EltadorAPI.LightParams lightParams)
        {
            // Unlike texture files, the light profile path is pinned as UTF-16 chars. A null
            // string gives a null pointer.
            fixed (char* lightProfilePath = lightParams.lightProfilePath)
            {
                // LightParams_Ptr is built from lightParams, with the pinned pointer standing in
                // for the path string.
                var lightParamsPtr = new EltadorAPI.LightParams_Ptr(lightParams, lightProfilePath);
                return EltadorNativeApi.Eltador_AddLight(eltadorInstance, (uint)uniqueId, in lightParamsPtr);
            }
        }

        unsafe EltadorResult IEltadorApiNative.Eltador_AddSoundSource(nint eltadorInstance, EltadorAPI.SoundSourceParams soundSource)
        {
            fixed (char* file = soundSource.file)
            {
                // The _Ptr struct is built and passed inside the fixed block, so the file name
                // stays pinned while the call runs.
                return EltadorNativeApi.Eltador_AddSoundSource(eltadorInstance, new EltadorAPI.SoundSourceParams_Ptr(soundSource, file));
            }
        }

        unsafe EltadorResult IEltadorApiNative.Eltador_UpdateSoundSource(nint eltadorInstance, EltadorAPI.SoundSourceParams soundSource)
        {
            fixed (char* file = soundSource.file)
            {
                // Same pinning as Eltador_AddSoundSource, passed to the update entry point.
                return EltadorNativeApi.Eltador_UpdateSoundSource(eltadorInstance, new EltadorAPI.SoundSourceParams_Ptr(soundSource, file));
            }
        }

        /// <summary>
        /// Zero terminated UTF-8 bytes of a texture file; null stays null, so the slot gets no file.
        /// </summary>
        private static byte[] Utf8(string text) => text == null ? null : Encoding.UTF8.GetBytes(text + "\0");
    }
}
