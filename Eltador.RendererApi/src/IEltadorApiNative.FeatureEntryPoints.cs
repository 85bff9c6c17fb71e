/*
 * Declares further members of the partial IEltadorApiNative interface. Each takes the renderer
 * instance handle first and returns an EltadorResult. Unlike the adapted members, the room ids
 * here are already unsigned.
 */
using GlmSharp;

namespace Eltador.RendererApi
{
    /// <summary>
    /// Entry points that the feature APIs call on the native API beside those of
    /// IEltadorApiNative.cs: building performance rooms, headless capture, streaming, section
    /// planes, bounding box and scroll wheel callbacks, and the update indicator.
    /// </summary>
    public partial interface IEltadorApiNative
    {
        /// <summary>
        /// eventMask selects which bounding box events the registration covers. userData is an
        /// opaque value handed over with the callback.
        /// </summary>
        EltadorResult Eltador_RegisterBoundingBoxCallback(nint eltadorInstance, BoundingBoxFlags eventMask, EltadorAPI.BoundingBoxCallbackProc boundingBoxCallback, nint userData);
        EltadorResult Eltador_BuildingPerformanceCreateOrModifyRoom(nint eltador, uint roomId, PlaceholderTransformation transformation, BuildingPerformanceGeometryParams roomParams, uint performanceId);
        EltadorResult Eltador_BuildingPerformanceDeleteRoom(nint eltador, uint roomId);
        EltadorResult Eltador_BuildingPerformanceDeleteAllRooms(nint eltador);
        /// <summary>
        /// colorTable is a raw pointer, so its length reaches the native side only through
        /// performanceBinCount.
        /// </summary>
        EltadorResult Eltador_BuildingPerformanceSetColorTable(nint eltador, uint performanceBinCount, nint colorTable);
        EltadorResult Eltador_GetIsHeadlessModeEnabled(nint eltador, out bool isEnabled);
        EltadorResult Eltador_StartHostMemoryScreenshotCapturing(nint eltadorInstance, LayeredHostMemory.NativeMemory outputLayeredHostMemory, EltadorAPI.EltadorCallbackProc onFinished);
        EltadorResult Eltador_RegisterScrollWheelDeltaCallback(nint eltador, EltadorAPI.EltadorCallbackMouseWheelDelta onWheelDelta, nint userData);
        /// <summary>
        /// numPlanes is passed separately from planeData, so it must not exceed the array's length.
        /// </summary>
        EltadorResult Eltador_SetSectionPlanes(nint eltadorInstance, int numPlanes, vec4[] planeData);
        EltadorResult Eltador_RemoveAllSectionPlanes(nint eltadorInstance);
        /// <summary>
        /// The handle returned here is the one that Eltador_GetStreamInformation and
        /// Eltador_StopStreaming take.
        /// </summary>
        EltadorResult Eltador_StartStreaming(nint eltadorInstance, EltadorStreamingConfig config, EltadorAPI.EltadorStreamingCallbackProc callback, nint userData, out EltadorStreamingHandle handle);
        EltadorResult Eltador_GetStreamInformation(nint eltadorInstance, EltadorStreamingHandle handle, out EltadorStreamInformation info);
        EltadorResult Eltador_StopStreaming(nint eltadorInstance, EltadorStreamingHandle handle);
        /// <summary>
        /// Uses the streaming callback type for a single frame, with no handle to stop.
        /// </summary>
        EltadorResult Eltador_GetSingleFrame(nint eltadorInstance, EltadorSingleFrameConfig config, EltadorAPI.EltadorStreamingCallbackProc callback, nint userData);
        EltadorResult Eltador_ShowUpdateIndicator(nint eltadorInstance, bool showUpdateIndicator);
    }
}
