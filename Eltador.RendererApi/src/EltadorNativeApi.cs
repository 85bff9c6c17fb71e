/*
 * Binds the managed side to the native renderer library. Each static extern marshals its arguments
 * and returns the native status as it arrives, and the nested forwarding class exposes the same
 * calls through IEltadorApiNative. A caller first creates an API handle, then a renderer handle
 * from it, and passes one of them as the first argument of every later call. No handle is stored
 * here, so the caller owns both variables from creation to teardown. Arguments cross through the
 * default marshaler, UTF-8 and custom string marshalers, pinned blittable arrays and structs, or
 * raw pointers whose memory the caller manages. Most calls report an EltadorResult, and nothing
 * here turns it into an exception.
 */
using System.Runtime.InteropServices;
using System.Text;

using GlmSharp;

namespace Eltador.RendererApi;
/// <summary>
/// Static P/Invoke surface over the native renderer library. Two kinds of handle appear here: an
/// API handle from Eltador_InitializeApi and a renderer handle from Eltador_Initialize_Headless,
/// which takes the API handle. Functions named with apiInstance take the first kind, and functions
/// named with eltador or eltadorInstance take the second.
/// </summary>
public static partial class EltadorNativeApi
{
    /// <summary>
    /// The runtime resolves this bare name through the platform loader, which adds the platform's
    /// library prefix and extension. The native binary must therefore be named to match on each
    /// target.
    /// </summary>
    private const string Lib = "Eltador.Renderer";

    /// <summary>
    /// Creates the first-level handle that every other call depends on, either directly or through
    /// the renderer handle made from it. The path is converted to a temporary UTF-8 buffer that the
    /// marshaler releases when the call returns, so native code must copy the text if it keeps it.
    /// The same lifetime holds for every string argument in this class. The new handle arrives
    /// through out as a bare pointer-sized value, and nothing in this class frees it apart from a
    /// later Eltador_UninitializeApi.
    /// </summary>
    [DllImport(Lib)]
    public static extern EltadorResult Eltador_InitializeApi([MarshalAs(UnmanagedType.LPUTF8Str)] string logFileOrDirectory,
                                                             out nint apiInstance);

    /// <summary>
    /// The caller's handle variable is passed by reference, so native code can write a new value
    /// into that variable. Any other copy of the handle the caller holds is not touched.
    /// </summary>
    [DllImport(Lib)]
    public static extern EltadorResult Eltador_UninitializeApi(ref nint apiInstance);

    /// <summary>
    /// CharSet.Ansi makes the marshaler read the message back as ANSI, not UTF-8. The
    /// StringBuilder's capacity must be at least maxLength, because the native side may write up to
    /// that many characters into the buffer.
    /// </summary>
    [DllImport(Lib, EntryPoint = "Eltador_GetLastError", CharSet = CharSet.Ansi)]
    public static extern EltadorResult Eltador_GetLastError(nint eltadorInstance,
                                                            StringBuilder message,
                                                            ulong maxLength);

    /// <summary>
    /// Needs only the API handle, so it can be called without a renderer handle. The log path is
    /// marshaled as UTF-8 and lives only for the duration of the call.
    /// </summary>
    [DllImport(Lib)]
    public static extern EltadorResult Eltador_SetOptionalLogSink(nint apiInstance,
                                                                  [MarshalAs(UnmanagedType.LPUTF8Str)] string logFilePath);

    /// <summary>
    /// Each callback delegate passed here becomes a native function pointer. That pointer stays
    /// valid only while the managed delegate is reachable. Keep a reference for as long as the
    /// renderer may call back, or the garbage collector can collect the delegate while native code
    /// still holds the pointer.
    /// </summary>
    [DllImport(Lib)]
    public static extern EltadorResult Eltador_Initialize_Headless(nint apiInstance,
                                                                   [MarshalAs(UnmanagedType.LPUTF8Str)] string basePath,
                                                                   [MarshalAs(UnmanagedType.LPUTF8Str)] string basePathWriteable,
                                                                   out nint eltadorInstance,
                                                                   EltadorAPI.EltadorCallbackOnCloseExt onClose = null,
                                                                   EltadorAPI.EltadorCallbackProcRendererErrorExt onRendererError = null,
                                                                   nint userData = 0,
                                                                   [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(CrossPlatformUTF8StringArrayMarshaller))] string[] preInitCommands = null,
                                                                   int numOfPreInitCommands = 0);

    /// <summary>
    /// The registered delegate must be kept alive by the caller for as long as it stays registered.
    /// The marshaler does not root it beyond this call. The same holds for every Register and Set
    /// callback entry point below.
    /// </summary>
    [DllImport(Lib)]
    public static extern EltadorResult Eltador_RegisterOnHmdUsageChanged(nint eltadorInstance,
                                                                         EltadorAPI.EltadorCallbackProcHmdUsage onHmdUsageChanged);

    /// <summary>
    /// Shares its delegate type with Eltador_RegisterOnRayTracedArtificialLightsStatusChange, so
    /// one delegate instance can be passed to both. It must then stay reachable for as long as
    /// either registration may fire.
    /// </summary>
    [DllImport(Lib)]
    public static extern EltadorResult Eltador_RegisterOnRayTracedSunShadowsStatusChange(nint eltadorInstance,
                                                                                         EltadorAPI.EltadorCallbackRayTracedLightingStatusChange onRayTracedLightingStatusChange);
    
    [DllImport(Lib)]
    public static extern EltadorResult Eltador_RegisterOnRayTracedArtificialLightsStatusChange(nint eltadorInstance,
                                                                                               EltadorAPI.EltadorCallbackRayTracedLightingStatusChange onRayTracedLightingStatusChange);

    /// <summary>
    /// Unlike GetLastError and GetVersion, this path comes back through the UTF-8 builder
    /// marshaler, so non-ASCII directory names survive. The same capacity rule applies: capacity
    /// must be at least maxLength.
    /// </summary>
    [DllImport(Lib)]
    public static extern EltadorResult Eltador_GetLogDirectory(nint apiInstance,
                                                               [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(CrossPlatformUTF8StringBuilderMarshaler))] StringBuilder path,
                                                               ulong maxLength);

    /// <summary>
    /// maxLength is a ulong, which is 64 bits on every platform, so the matching native parameter
    /// must also be 64 bits wide. As with Eltador_GetLastError, the text comes back as ANSI.
    /// </summary>
    [DllImport(Lib, CharSet = CharSet.Ansi)]
    public static extern EltadorResult Eltador_GetVersion(nint apiInstance,
                                                          StringBuilder version,
                                                          ulong maxLength);

    /// <summary>
    /// Uses the same ANSI StringBuilder and 64-bit maxLength contract as Eltador_GetVersion. It
    /// takes the API handle, so it can be queried without creating a renderer.
    /// </summary>
    [DllImport(Lib, CharSet = CharSet.Ansi)]
    public static extern EltadorResult Eltador_GetVersionWithBuild(nint apiInstance,
                                                                   StringBuilder version,
                                                                   ulong maxLength);

    /// <summary>
    /// Passed by ref so the caller's renderer handle variable can be updated by the native side
    /// during teardown.
    /// </summary>
    [DllImport(Lib)]
    public static extern EltadorResult Eltador_Uninitialize(ref nint eltadorInstance);

    /// <summary>
    /// This class holds no state, so nothing here tracks whether a begin is outstanding. Matching
    /// each call with Eltador_EndUpdateWorld is left to the caller.
    /// </summary>
    [DllImport(Lib)]
    public static extern EltadorResult Eltador_BeginUpdateWorld(nint eltadorInstance);

    /// <summary>
    /// Reports its own EltadorResult. The wrapper does not combine it with the result of the
    /// matching begin call, so the caller checks both.
    /// </summary>
    [DllImport(Lib)]
    public static extern EltadorResult Eltador_EndUpdateWorld(nint eltadorInstance);

    /// <summary>
    /// onUpdate defaults to null, which the marshaler passes as a null function pointer. If native
    /// code invokes a non-null onUpdate after this call has returned, the delegate must still be
    /// reachable at that time.
    /// </summary>
    [DllImport(Lib)]
    public static extern EltadorResult Eltador_UpdateWorld(nint eltadorInstance,
                                                           EltadorAPI.EltadorCallbackProc onUpdate = null);

    /// <summary>
    /// The window handle comes back as a bare pointer-sized value with no SafeHandle around it.
    /// Nothing in this class releases it or tracks whether it is still valid after the renderer is
    /// torn down.
    /// </summary>
    [DllImport(Lib)]
    public static extern EltadorResult Eltador_GetRenderWindowHandle(nint eltadorInstance,
                                                                     out nint windowHandle);

    [DllImport(Lib)]
    public static extern EltadorResult Eltador_WaitForLoopModeIdle(nint eltador);

    [DllImport(Lib)]
    public static extern EltadorResult Eltador_SetRendererProcessingStateCallback(nint eltadorInstance,
                                                                                  EltadorAPI.EltadorCallbackRendererProcessingStatus callback);

    /// <summary>
    /// After this returns, the delegate passed to Eltador_SetRendererProcessingStateCallback no
    /// longer needs to be kept alive on its behalf.
    /// </summary>
    [DllImport(Lib)]
    public static extern EltadorResult Eltador_UnregisterRendererProcessingStateCallback(nint eltadorInstance);

    /// <summary>
    /// A bool parameter without MarshalAs is sent as a 4-byte Win32 BOOL. The native signature must
    /// match that width, and this applies to every bool argument in this file.
    /// </summary>
    [DllImport(Lib)]
    public static extern EltadorResult Eltador_ExecuteConsoleCommand(nint eltadorInstance,
                                                                     [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(CrossPlatformStringMarshaler))] string command,
                                                                     bool waitForExecution = false);

    [DllImport(Lib)]
    public static extern EltadorResult Eltador_ClearWorld(nint eltadorInstance);

    /// <summary>
    /// The in modifier sends a pointer to the caller's ModelGeometryParams. If the struct is
    /// blittable, the marshaler pins the caller's storage; otherwise it builds a native copy for
    /// the duration of the call. Either way, native code must not keep the pointer after returning.
    /// </summary>
    [DllImport(Lib)]
    public static extern EltadorResult Eltador_CreateModelFromGeometry(nint eltadorInstance,
                                                                      uint modelDataId,
                                                                      in ModelGeometryParams modelGeometryParams);

    /// <summary>
    /// Passes its parameter struct the same way as Eltador_CreateModelFromGeometry, using the
    /// extended struct. It takes modelDataId in the same position.
    /// </summary>
    [DllImport(Lib)]
    public static extern EltadorResult Eltador_CreateModelFromGeometryExtended(nint eltadorInstance,
                                                                              uint modelDataId,
                                                                              in ModelGeometryParamsExtended modelGeometryParamsExtended);

    /// <summary>
    /// The parameter block is passed by value here, unlike the geometry overloads above, which pass
    /// by readonly reference.
    /// </summary>
    [DllImport(Lib)]
    public static extern EltadorResult Eltador_CreateModelFromRPCData(nint eltadorInstance,
                                                                      uint modelDataId,
                                                                      ModelRpcParams rpcDataParams);

    /// <summary>
    /// usageType is an enum and crosses as its underlying integer, so the native enum must use the
    /// same values. The filename goes through CrossPlatformStringMarshaler rather than the
    /// LPUTF8Str marshaling used by the API-handle functions.
    /// </summary>
    [DllImport(Lib)]
    public static extern EltadorResult Eltador_CreateModelFromAssetFile(nint eltadorInstance,
                                                                        uint modelDataId,
                                                                        [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(CrossPlatformStringMarshaler))] string filename,
                                                                        FamilyClass usageType);

    /// <summary>
    /// modelInstanceParams is passed by pointer, like the geometry structs. The pair of modelDataId
    /// and modelInstanceId names the instance, and Eltador_RemoveModelInstance takes the same pair.
    /// </summary>
    [DllImport(Lib)]
    public static extern EltadorResult Eltador_AddModelInstance(nint eltadorInstance,
                                                                uint modelDataId,
                                                                uint modelInstanceId,
                                                                in ModelInstanceParams modelInstanceParams);

    /// <summary>
    /// SizeParamIndex = 1 points at numInstances, because parameter 0 is the handle. All three
    /// arrays must hold at least numInstances elements. The per-entry results array is optional,
    /// and when it is null only the overall return code is available.
    /// </summary>
    [DllImport(Lib)]
    public static extern EltadorResult Eltador_AddModelInstances(nint eltadorInstance,
                                                                 uint numInstances,
                                                                 [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] ModelEntityId[] instances,
                                                                 [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] ModelInstanceParams[] instanceParams,
                                                                 [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] EltadorResult[] results = null);

    /// <summary>
    /// Single-instance form of Eltador_RemoveModelInstances. It takes the two ids directly instead
    /// of a ModelEntityId entry and reports one overall result, with no per-entry array.
    /// </summary>
    [DllImport(Lib)]
    public static extern EltadorResult Eltador_RemoveModelInstance(nint eltadorInstance,
                                                                   uint modelDataId,
                                                                   uint instanceId);

    /// <summary>
    /// Same layout as Eltador_AddModelInstances. numInstances is parameter 1 and sizes both
    /// arrays.
    /// </summary>
    [DllImport(Lib)]
    public static extern EltadorResult Eltador_RemoveModelInstances(nint eltadorInstance,
                                                                    uint numInstances,
                                                                    [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] ModelEntityId[] instances,
                                                                    [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] EltadorResult[] results = null);

    /// <summary>
    /// Takes only the model id and names no instances. Whether existing instances of the model are
    /// affected is decided natively.
    /// </summary>
    [DllImport(Lib)]
    public static extern EltadorResult Eltador_RemoveModel(nint eltadorInstance,
                                                           uint modelDataId);

    /// <summary>
    /// Clears all materials in one call instead of one Eltador_RemoveMaterial per uniqueId, so the
    /// caller does not need a list of the ids it added.
    /// </summary>
    [DllImport(Lib)]
    public static extern EltadorResult Eltador_RemoveAllMaterials(nint eltadorInstance);

    /// <summary>
    /// Both parameter structs are passed by pointer through in. uniqueId is a uint, the same id
    /// type lights use, whereas sound sources, views, annotations and entity groups use int ids.
    /// </summary>
    [DllImport(Lib)]
    public static extern EltadorResult Eltador_AddMaterial(nint eltadorInstance,
                                                           uint uniqueId,
                                                           in MaterialParameter mparams,
                                                           in TextureParams_Ptr texParams);

    [DllImport(Lib)]
    public static extern EltadorResult Eltador_RemoveMaterial(nint eltadorInstance,
                                                              uint uniqueId);

    /// <summary>
    /// This returns the detected kind directly rather than a EltadorResult, so no separate error
    /// code is available.
    /// </summary>
    [DllImport(Lib)]
    public static extern BumpMapKind Eltador_DetectBumpMapType(nint apiInstance,
                                                               [MarshalAs(UnmanagedType.LPUTF8Str)] string filename);

    /// <summary>
    /// bytesCount tells the native side how many bytes of imageBytes to read, so it must not exceed
    /// imageBytes.Length. The MIME type is sent as an ANSI string.
    /// </summary>
    [DllImport(Lib)]
    public static extern BumpMapKind Eltador_DetectBumpMapTypeFromBuffer(nint apiInstance,
                                                                         byte[] imageBytes,
                                                                         int bytesCount,
                                                                         [MarshalAs(UnmanagedType.LPStr)] string mimeType);

    /// <summary>
    /// LightParams_Ptr is passed by pointer through in, so the same pin-or-copy rule as for the
    /// geometry structs applies. Native code must not keep the pointer after returning.
    /// </summary>
    [DllImport(Lib)]
    public static extern EltadorResult Eltador_AddLight(nint eltadorInstance,
                                                        uint uniqueId,
                                                        in EltadorAPI.LightParams_Ptr lightParams);

    [DllImport(Lib)]
    public static extern EltadorResult Eltador_RemoveLight(nint eltadorInstance,
                                                           uint uniqueId);

    /// <summary>
    /// numLights is parameter 1 and sizes lightIds. Eltador_HideLights uses the same rule.
    /// </summary>
    [DllImport(Lib)]
    public static extern EltadorResult Eltador_ShowLights(nint eltadorInstance,
                                                          uint numLights,
                                                          [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] uint[] lightIds,
                                                          bool forceComplexIcon,
                                                          bool enableClustering);

    /// <summary>
    /// lightIds is a uint array, which is blittable. The marshaler therefore pins it and hands
    /// native code a pointer to its first element instead of copying it.
    /// </summary>
    [DllImport(Lib)]
    public static extern EltadorResult Eltador_HideLights(nint eltadorInstance,
                                                          uint numLights,
                                                          [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] uint[] lightIds);

    /// <summary>
    /// The hour is a float, so fractional hours are allowed. For example, 14.5 is half past two.
    /// </summary>
    [DllImport(Lib)]
    public static extern EltadorResult Eltador_SetDate(nint eltadorInstance,
                                                       int day,
                                                       int month,
                                                       int year,
                                                       float hour);

    /// <summary>
    /// diffHoursToGmt is a float, so differences that are not whole hours fit. For example, 5.5
    /// stands for five and a half hours, and 5.75 for five hours and forty-five minutes.
    /// </summary>
    [DllImport(Lib)]
    public static extern EltadorResult Eltador_SetTimeZone(nint eltadorInstance, float diffHoursToGmt);

    /// <summary>
    /// The signature does not fix the unit of the angle. The native side interprets the float.
    /// </summary>
    [DllImport(Lib)]
    public static extern EltadorResult Eltador_SetNorthAngleOffset(nint eltadorInstance, float angleOffset);

    /// <summary>
    /// The native side fills the caller's TimeData through a pointer. The result can be passed back
    /// unchanged to Eltador_SetFullDate, which takes the same struct by readonly reference.
    /// </summary>
    [DllImport(Lib)]
    public static extern EltadorResult Eltador_GetDate(nint eltadorInstance,
                                                       out EltadorAPI.TimeData timeData);

    [DllImport(Lib)]
    public static extern EltadorResult Eltador_SetFullDate(nint eltadorInstance,
                                                           in EltadorAPI.TimeData timeData);

    [DllImport(Lib)]
    public static extern EltadorResult Eltador_SetDateParamsChangedCallback(nint eltadorInstance,
                                                                            EltadorAPI.EltadorCallbackDateParamsChange callback);

    /// <summary>
    /// Each out pointer refers to native memory holding count entries. The wrapper only exposes raw
    /// pointers, so the caller must read them with Marshal and not assume managed ownership.
    /// </summary>
    [DllImport(Lib)]
    public static extern EltadorResult Eltador_GetRpcMappings(nint eltadorInstance,
                                                              out uint count,
                                                              out nint guids,
                                                              out nint categories,
                                                              out nint names);

    [DllImport(Lib)]
    public static extern EltadorResult Eltador_RemoveAllSoundSources(nint eltadorInstance);

    /// <summary>
    /// SoundSourceParams_Ptr is passed by value, so native code receives a copy of the struct in
    /// its arguments rather than a pointer to the caller's variable. Eltador_UpdateSoundSource
    /// passes it the same way.
    /// </summary>
    [DllImport(Lib)]
    public static extern EltadorResult Eltador_AddSoundSource(nint eltadorInstance,
                                                              EltadorAPI.SoundSourceParams_Ptr soundSource);

    /// <summary>
    /// Unlike lights and materials, sound sources are removed by an int id rather than a uint.
    /// </summary>
    [DllImport(Lib)]
    public static extern EltadorResult Eltador_RemoveSoundSource(nint eltadorInstance,
                                                                 int id);

    [DllImport(Lib)]
    public static extern EltadorResult Eltador_UpdateSoundSource(nint eltadorInstance,
                                                                 EltadorAPI.SoundSourceParams_Ptr soundSource);

    /// <summary>
    /// Both parameter structs go by value, so their full contents are copied into the native call's
    /// arguments. The native signature must take them by value with an identical layout.
    /// </summary>
    [DllImport(Lib)]
    public static extern EltadorResult Eltador_BuildingPerformanceCreateOrModifyRoom(nint eltador,
                                                                                     uint roomId,
                                                                                     PlaceholderTransformation transformation,
                                                                                     BuildingPerformanceGeometryParams roomParams,
                                                                                     uint performanceId);

    /// <summary>
    /// roomId is the same uint given to Eltador_BuildingPerformanceCreateOrModifyRoom. No structs
    /// are involved in deletion.
    /// </summary>
    [DllImport(Lib)]
    public static extern EltadorResult Eltador_BuildingPerformanceDeleteRoom(nint eltador,
                                                                             uint roomId);

    [DllImport(Lib)]
    public static extern EltadorResult Eltador_BuildingPerformanceDeleteAllRooms(nint eltador);

    /// <summary>
    /// colorTable is a raw pointer whose entries are counted by performanceBinCount. The memory
    /// must stay valid for the duration of the call.
    /// </summary>
    [DllImport(Lib)]
    public static extern EltadorResult Eltador_BuildingPerformanceSetColorTable(nint eltador,
                                                                                uint performanceBinCount,
                                                                                nint colorTable);

    /// <summary>
    /// Fills the caller's CameraParams through a pointer. The same struct type can be handed to
    /// Eltador_SetCamera, which takes it by readonly reference.
    /// </summary>
    [DllImport(Lib)]
    public static extern EltadorResult Eltador_GetCamera(nint eltador,
                                                         out EltadorAPI.CameraParams cameraParams);

    /// <summary>
    /// onCameraTransitionEnded has no default, so every call must supply an argument for it, even
    /// if that argument is null. A null delegate is marshaled as a null function pointer, and
    /// transitionFlags crosses as the underlying integer of CameraTransitionFlags.
    /// </summary>
    [DllImport(Lib)]
    public static extern EltadorResult Eltador_SetCamera(nint eltador,
                                                         in EltadorAPI.CameraParams cameraParams,
                                                         CameraTransitionFlags transitionFlags,
                                                         EltadorAPI.EltadorCallbackCameraTransitionEnded onCameraTransitionEnded);

    /// <summary>
    /// The delegate registered here is separate from the one given to Eltador_SetCamera, and each
    /// must be kept reachable on its own terms.
    /// </summary>
    [DllImport(Lib)]
    public static extern EltadorResult Eltador_RegisterCameraParamsChanged(nint eltador,
                                                                           EltadorAPI.EltadorCallbackCameraParamsChanged onCameraParamsChanged);

    /// <summary>
    /// Blocks the calling thread until the requested number of frames has been rendered.
    /// </summary>
    [DllImport(Lib)]
    public static extern EltadorResult Eltador_WaitForNumFramesRendered(nint eltador,
                                                                        ulong numFrames);

    [DllImport(Lib)]
    public static extern EltadorResult Eltador_RegisterMovementModeChanged(nint eltador,
                                                                           EltadorAPI.EltadorCallbackMovementModeChanged onMovementModeChanged);

    /// <summary>
    /// A registration is made per KeyScancode value, so watching several keys takes one call each.
    /// The same delegate instance can be reused across keys, and it must stay reachable for as long
    /// as any of those registrations can fire.
    /// </summary>
    [DllImport(Lib)]
    public static extern EltadorResult Eltador_RegisterKeyDownCallback(nint eltador,
                                                                       KeyScancode key,
                                                                       EltadorAPI.EltadorCallbackKeyStateChange onKeyStateChanged);

    /// <summary>
    /// Mirrors Eltador_RegisterKeyDownCallback for key release and uses the same delegate type, so
    /// one handler can serve both directions.
    /// </summary>
    [DllImport(Lib)]
    public static extern EltadorResult Eltador_RegisterKeyUpCallback(nint eltador,
                                                                     KeyScancode key,
                                                                     EltadorAPI.EltadorCallbackKeyStateChange onKeyStateChanged);

    [DllImport(Lib)]
    public static extern EltadorResult Eltador_RegisterInputDeviceChangeCallback(nint eltador,
                                                                                 EltadorAPI.EltadorCallbackInputDeviceChange onInputeDeviceChanged);

    /// <summary>
    /// EltadorInputDevice is written through a pointer to the caller's variable.
    /// Eltador_RegisterInputDeviceChangeCallback is the counterpart that reports changes through a
    /// delegate.
    /// </summary>
    [DllImport(Lib)]
    public static extern EltadorResult Eltador_GetInputDevice(nint eltador,
                                                              out EltadorInputDevice inputDevice);

    /// <summary>
    /// userData is a pointer-sized value handed to native code unchanged. Nothing on the managed
    /// side pins or frees whatever it refers to, so any object behind it must be kept alive by the
    /// caller, for example with a GCHandle.
    /// </summary>
    [DllImport(Lib)]
    public static extern EltadorResult Eltador_RegisterScrollWheelDeltaCallback(nint eltador,
                                                                                EltadorAPI.EltadorCallbackMouseWheelDelta onWheelDelta,
                                                                                nint userData);

    /// <summary>
    /// id is an int, and name goes through CrossPlatformStringMarshaler. SceneParams is passed by
    /// pointer through in, so native code must copy anything it needs before returning.
    /// </summary>
    [DllImport(Lib)]
    public static extern EltadorResult Eltador_AddView(nint eltador,
                                                       int id,
                                                       [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(CrossPlatformStringMarshaler))] string name,
                                                       in SceneParams sceneParams);

    [DllImport(Lib)]
    public static extern EltadorResult Eltador_RemoveView(nint eltador,
                                                          int id);

    [DllImport(Lib)]
    public static extern EltadorResult Eltador_RemoveAllViews(nint eltador);

    /// <summary>
    /// numPlanes is parameter 1 and sizes planeData. Each plane is one GlmSharp vec4 passed as a
    /// contiguous block of floats.
    /// </summary>
    [DllImport(Lib)]
    public static extern EltadorResult Eltador_SetSectionPlanes(nint eltador,
                                                                int numPlanes,
                                                                [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] vec4[] planeData);

    [DllImport(Lib)]
    public static extern EltadorResult Eltador_RemoveAllSectionPlanes(nint eltador);

    /// <summary>
    /// The out bool is the enabled flag, despite the parameter name. It is marshaled back from a
    /// 4-byte BOOL.
    /// </summary>
    [DllImport(Lib)]
    public static extern EltadorResult Eltador_GetSelectionModeEnabled(nint eltadorInstance,
                                                                       out bool instanceId);

    /// <summary>
    /// The bool argument is the enabled state that Eltador_GetSelectionModeEnabled reports. It is
    /// sent as a 4-byte BOOL.
    /// </summary>
    [DllImport(Lib)]
    public static extern EltadorResult Eltador_SetSelectionModeEnabled(nint eltadorInstance,
                                                                       bool instanceId);

    /// <summary>
    /// The model id and instance id together address one instance, the same pair used by
    /// Eltador_AddModelInstance. Eltador_DeactivateHoverEffect takes the same pair.
    /// </summary>
    [DllImport(Lib)]
    public static extern EltadorResult Eltador_ActivateHoverEffect(nint eltadorInstance,
                                                                   uint modelId,
                                                                   uint instanceId);

    [DllImport(Lib)]
    public static extern EltadorResult Eltador_DeactivateHoverEffect(nint eltadorInstance,
                                                                     uint modelId,
                                                                     uint instanceId);

    /// <summary>
    /// Clears hover effects without naming any instance, so the caller does not need to remember
    /// which pairs were activated.
    /// </summary>
    [DllImport(Lib)]
    public static extern EltadorResult Eltador_DeactivateAllHoverEffects(nint eltadorInstance);

    /// <summary>
    /// Uses the same id pair as the hover functions. Selection effects have their own activate,
    /// deactivate and deactivate-all calls, separate from the hover ones.
    /// </summary>
    [DllImport(Lib)]
    public static extern EltadorResult Eltador_ActivateSelectionEffect(nint eltadorInstance,
                                                                       uint modelId,
                                                                       uint instanceId);

    [DllImport(Lib)]
    public static extern EltadorResult Eltador_DeactivateSelectionEffect(nint eltadorInstance,
                                                                         uint modelId,
                                                                         uint instanceId);

    [DllImport(Lib)]
    public static extern EltadorResult Eltador_DeactivateAllSelectionEffects(nint eltadorInstance);

    [DllImport(Lib)]
    public static extern EltadorResult Eltador_RegisterEntitySelectionStatusChangeCallback(nint eltadorInstance,
                                                                                           EltadorAPI.EltadorCallbackEntitySelectionStatusChanged onEntitySelectionStatusChanged);

    [DllImport(Lib)]
    public static extern EltadorResult Eltador_RegisterContextMenuOpenCallback(nint eltadorInstance,
                                                                               EltadorAPI.EltadorCallbackContextMenuOpen onContextMenuOpen);

    /// <summary>
    /// The annotation struct is passed by pointer through in, with no separate id argument, whereas
    /// Eltador_RemoveAnnotation takes an int id.
    /// </summary>
    [DllImport(Lib)]
    public static extern EltadorResult Eltador_AddAnnotation(nint eltadorInstance,
                                                             in Annotation annotation);

    [DllImport(Lib)]
    public static extern EltadorResult Eltador_RemoveAnnotation(nint eltadorInstance,
                                                                int annotationId);

    [DllImport(Lib)]
    public static extern EltadorResult Eltador_RemoveAllAnnotations(nint eltadorInstance);

    [DllImport(Lib)]
    public static extern EltadorResult Eltador_RegisterAnnotationSelectionChangedCallback(nint eltadorInstance,
                                                                                          EltadorAPI.EltadorCallbackAnnotationSelectionStatusChanged onAnnotationSelectionStatusChanged);

    /// <summary>
    /// Both strings go through CrossPlatformStringMarshaler. onFinish uses CallbackProcExt rather
    /// than the EltadorCallbackProc used by the capture functions. If it is called after this
    /// function returns, the delegate must remain reachable until then.
    /// </summary>
    [DllImport(Lib)]
    public static extern EltadorResult Eltador_StartCreateStandalone(nint eltadorInstance,
                                                                     [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(CrossPlatformStringMarshaler))] string dir,
                                                                     [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(CrossPlatformStringMarshaler))] string standaloneName,
                                                                     StandaloneMode mode,
                                                                     EltadorAPI.CallbackProcExt onFinish = null);

    /// <summary>
    /// A bool return without MarshalAs is read as a 4-byte Win32 BOOL.
    /// </summary>
    [DllImport(Lib)]
    public static extern bool Eltador_ValidateSkyboxFile(nint apiInstance,
                                                  [MarshalAs(UnmanagedType.LPUTF8Str)] string fileName);

    /// <summary>
    /// Needs only the API handle. SkyboxParams is written through a pointer to the caller's
    /// variable, and the file name is passed as temporary UTF-8.
    /// </summary>
    [DllImport(Lib)]
    public static extern EltadorResult Eltador_ExtractSkyboxParameters(nint apiInstance,
                                                                       [MarshalAs(UnmanagedType.LPUTF8Str)] string fileName,
                                                                       out EltadorAPI.SkyboxParams skyboxParams);

    /// <summary>
    /// waitForCmdExecution defaults to true here, unlike waitForExecution on
    /// Eltador_ExecuteConsoleCommand. onFinished and onUpdate default to null. When they are given,
    /// both delegates must stay reachable for as long as native code can still invoke them.
    /// </summary>
    [DllImport(Lib)]
    public static extern EltadorResult Eltador_StartVideoCapturing(nint eltador,
                                                                   [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(CrossPlatformStringMarshaler))] string fileName,
                                                                   EltadorAPI.EltadorCallbackProc onFinished = null,
                                                                   EltadorAPI.EltadorCallbackProcProgress onUpdate = null,
                                                                   bool waitForCmdExecution = true);

    /// <summary>
    /// Both keyframe positions are int indexes, the same kind of index the keyframe functions below
    /// take. Eltador_GetVideoPathKeyframeCount gives the count to choose them from.
    /// </summary>
    [DllImport(Lib)]
    public static extern EltadorResult Eltador_StartVideoPreview(nint eltador,
                                                                 int startKeyframeIndex,
                                                                 int endKeyframeIndex,
                                                                 EltadorAPI.EltadorCallbackProc onFinished = null);

    /// <summary>
    /// bytesCount is parameter 2 and tells the marshaler how many bytes to copy into the new
    /// managed array. The marshaler frees the native buffer with CoTaskMemFree after copying.
    /// </summary>
    [DllImport(Lib)]
    public static extern EltadorResult Eltador_GetVideopath(nint eltador,
                                                            [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2)] out byte[] serializedVideopath,
                                                            out int bytesCount);

    /// <summary>
    /// bytesCount must not exceed serializedVideopath.Length.
    /// </summary>
    [DllImport(Lib)]
    public static extern EltadorResult Eltador_SetVideopath(nint eltador,
                                                            byte[] serializedVideopath,
                                                            int bytesCount);

    /// <summary>
    /// The enabled flag comes back as a 4-byte BOOL written through a pointer to the caller's
    /// variable.
    /// </summary>
    [DllImport(Lib)]
    public static extern EltadorResult Eltador_GetVideoEditorState(nint eltador,
                                                                   out bool enabled);

    [DllImport(Lib)]
    public static extern EltadorResult Eltador_SetVideoEditorState(nint eltador,
                                                                   bool enabled);

    /// <summary>
    /// The count is a uint, while keyframe indexes elsewhere are int, so conversions between them
    /// should be checked. An unchecked cast of 4294967295 yields -1, the value
    /// Eltador_CreateKeyframe takes as its no-position default.
    /// </summary>
    [DllImport(Lib)]
    public static extern EltadorResult Eltador_GetVideoPathKeyframeCount(nint eltador,
                                                                         out uint keyframeCount);

    /// <summary>
    /// VideoPathParams is written through a pointer. Eltador_SetVideoPathParameters takes the same
    /// struct by readonly reference, so a read-modify-write round trip needs no conversion.
    /// </summary>
    [DllImport(Lib)]
    public static extern EltadorResult Eltador_GetVideoPathParameters(nint eltador,
                                                                      out VideoPathParams parameters);

    [DllImport(Lib)]
    public static extern EltadorResult Eltador_SetVideoPathParameters(nint eltador,
                                                                      in VideoPathParams parameters);

    /// <summary>
    /// index is an int, and the Keyframe is written through a pointer to the caller's variable.
    /// </summary>
    [DllImport(Lib)]
    public static extern EltadorResult Eltador_GetKeyframeParameters(nint eltador,
                                                                     int index,
                                                                     out Keyframe keyframe);

    /// <summary>
    /// With the default index of -1, no explicit position is given for the new keyframe.
    /// </summary>
    [DllImport(Lib)]
    public static extern EltadorResult Eltador_CreateKeyframe(nint eltador,
                                                              in Keyframe keyframe,
                                                              int index = -1);

    /// <summary>
    /// Unlike Eltador_CreateKeyframe, index has no default here, so the target keyframe must always
    /// be given.
    /// </summary>
    [DllImport(Lib)]
    public static extern EltadorResult Eltador_UpdateKeyframe(nint eltador,
                                                              in Keyframe keyframe,
                                                              int index);

    [DllImport(Lib)]
    public static extern EltadorResult Eltador_DeleteKeyframe(nint eltador,
                                                              int index);

    [DllImport(Lib)]
    public static extern EltadorResult Eltador_DeleteAllKeyframes(nint eltador);

    /// <summary>
    /// Paired with Eltador_GetEnteredKeyframe, which reads the index back, and
    /// Eltador_LeaveKeyframe, which takes no index.
    /// </summary>
    [DllImport(Lib)]
    public static extern EltadorResult Eltador_EnterKeyframe(nint eltador,
                                                             int index);

    /// <summary>
    /// The index is written through a pointer to the caller's int.
    /// </summary>
    [DllImport(Lib)]
    public static extern EltadorResult Eltador_GetEnteredKeyframe(nint eltador,
                                                                  out int index);

    [DllImport(Lib)]
    public static extern EltadorResult Eltador_LeaveKeyframe(nint eltador);

    /// <summary>
    /// Both interactive keyframe registrations name their delegate parameter onEntered, but the
    /// delegate types differ, so a handler built for one cannot be passed to the other.
    /// </summary>
    [DllImport(Lib)]
    public static extern EltadorResult Eltador_RegisterOnKeyframeEnteredInteractivelyCallback(nint eltador,
                                                                                              EltadorAPI.EltadorCallbackKeyframeEnteredInteractively onEntered);

    [DllImport(Lib)]
    public static extern EltadorResult Eltador_RegisterOnKeyframeCreatedInteractivelyCallback(nint eltador,
                                                                                              EltadorAPI.EltadorCallbackKeyframeCreatedInteractively onEntered);

    /// <summary>
    /// Follows the same argument pattern and defaults as Eltador_StartVideoCapturing, with the same
    /// lifetime rule for the two optional delegates.
    /// </summary>
    [DllImport(Lib)]
    public static extern EltadorResult Eltador_StartScreenshotCapturing(nint eltador,
                                                                        [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(CrossPlatformStringMarshaler))] string fileName,
                                                                        EltadorAPI.EltadorCallbackProc onFinished = null,
                                                                        EltadorAPI.EltadorCallbackProcProgress onUpdate = null,
                                                                        bool waitForCmdExecution = true);

    /// <summary>
    /// filePattern takes the place where the other capture functions take fileName, and it is still
    /// converted through CrossPlatformStringMarshaler.
    /// </summary>
    [DllImport(Lib)]
    public static extern EltadorResult Eltador_StartBatchScreenshotCapturing(nint eltador,
                                                                             [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(CrossPlatformStringMarshaler))] string filePattern,
                                                                             EltadorAPI.EltadorCallbackProc onFinished = null,
                                                                             EltadorAPI.EltadorCallbackProcProgress onUpdate = null,
                                                                             bool waitForCmdExecution = true);

    [DllImport(Lib)]
    public static extern EltadorResult Eltador_StartPanoramaCapturing(nint eltador,
                                                                      [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(CrossPlatformStringMarshaler))] string fileName,
                                                                      EltadorAPI.EltadorCallbackProc onFinished = null,
                                                                      EltadorAPI.EltadorCallbackProcProgress onUpdate = null,
                                                                      bool waitForCmdExecution = true);

    /// <summary>
    /// Takes only the renderer handle and names no particular capture. Which capture it stops is
    /// decided natively.
    /// </summary>
    [DllImport(Lib)]
    public static extern EltadorResult Eltador_CancelCapturing(nint eltador);

    /// <summary>
    /// The converted image comes back as a raw native pointer plus a byte count. The wrapper does
    /// not copy it, so read it with Marshal.Copy before relying on the data.
    /// </summary>
    [DllImport(Lib)]
    public static extern EltadorResult Eltador_ConvertToPng(nint apiInstance,
                                                            byte[] imageBytes,
                                                            int bytesCount,
                                                            out nint convertedImageBytes,
                                                            out int convertedImageBytesCount);

    [DllImport(Lib)]
    public static extern EltadorResult Eltador_SetConsoleEnabled(nint eltador,
                                                                 bool enableConsole);

    /// <summary>
    /// Returns a VideoCheckResult directly instead of an EltadorResult and needs only the API
    /// handle. The video path goes out as temporary UTF-8.
    /// </summary>
    [DllImport(Lib)]
    public static extern VideoCheckResult Eltador_CheckVideoTextureSupport(nint apiInstance,
                                                                           [MarshalAs(UnmanagedType.LPUTF8Str)] string videoPath);

    /// <summary>
    /// Both paths are UTF-8 and live only for the call, so native code must copy them if its work
    /// continues afterwards.
    /// </summary>
    [DllImport(Lib)]
    public static extern EltadorResult Eltador_GenerateVideoThumbnail(nint apiInstance,
                                                          [MarshalAs(UnmanagedType.LPUTF8Str)] string videoPath,
                                                          [MarshalAs(UnmanagedType.LPUTF8Str)] string thumbnailOutputPath);

    /// <summary>
    /// GpuFeatureFlags is written through a pointer to the caller's variable and crosses as its
    /// underlying integer.
    /// </summary>
    [DllImport(Lib)]
    public static extern EltadorResult Eltador_GetSupportedGPUFeatureFlags(nint apiInstance,
                                                                           out GpuFeatureFlags gpuFeatureFlags);

    /// <summary>
    /// gpuInfo is marked [In, Out], so its contents are marshaled to native code and copied back
    /// into the same managed array afterwards. numGpuInformation, parameter 1, tells native code
    /// how many entries it offers, and numGpusWritten and selectedGpuIndex come back as separate
    /// uint values.
    /// </summary>
    [DllImport(Lib)]
    public static extern EltadorResult Eltador_QueryGPUInformation(nint apiInstance,
                                                                   int numGpuInformation,
                                                                   [Out] [In] [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] GpuInformation[] gpuInfo,
                                                                   out uint numGpusWritten,
                                                                   out uint selectedGpuIndex);

    /// <summary>
    /// Needs only the API handle. deviceName is passed as temporary UTF-8, and the availability
    /// flag comes back as a 4-byte BOOL.
    /// </summary>
    [DllImport(Lib)]
    public static extern EltadorResult Eltador_QueryDlssAvailability(nint apiInstance,
                                                                     [MarshalAs(UnmanagedType.LPUTF8Str)] string deviceName,
                                                                     out bool isDlssAvailable);

    /// <summary>
    /// Group ids are ints supplied by the caller rather than returned by native code.
    /// </summary>
    [DllImport(Lib)]
    public static extern EltadorResult Eltador_CreateEntityGroup(nint eltadorInstance,
                                                                 int groupId);

    [DllImport(Lib)]
    public static extern EltadorResult Eltador_RemoveEntityGroup(nint eltadorInstance,
                                                                 int groupId);

    /// <summary>
    /// SizeParamIndex = 2 points at numInstances, because groupId sits at index 1. The instances
    /// array, and results when given, must hold at least numInstances elements. The other
    /// entity-group overloads follow the same rule.
    /// </summary>
    [DllImport(Lib)]
    public static extern EltadorResult Eltador_AddModelInstancesToEntityGroup(nint eltadorInstance,
                                                                              int groupId,
                                                                              uint numInstances,
                                                                              [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2)] ModelEntityId[] instances,
                                                                              [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2)] EltadorResult[] results = null);

    [DllImport(Lib)]
    public static extern EltadorResult Eltador_RemoveModelInstancesFromEntityGroup(nint eltadorInstance,
                                                                                   int groupId,
                                                                                   uint numInstances,
                                                                                   [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2)] ModelEntityId[] instances,
                                                                                   [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2)] EltadorResult[] results = null);

    /// <summary>
    /// Placeholder instances are identified by the same ModelEntityId struct as model instances, so
    /// one array type serves both the model and the placeholder group functions.
    /// </summary>
    [DllImport(Lib)]
    public static extern EltadorResult Eltador_AddPlaceholderInstancesToEntityGroup(nint eltadorInstance,
                                                                                    int groupId,
                                                                                    uint numInstances,
                                                                                    [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2)] ModelEntityId[] instances,
                                                                                    [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2)] EltadorResult[] results = null);

    [DllImport(Lib)]
    public static extern EltadorResult Eltador_RemovePlaceholderInstancesFromEntityGroup(nint eltadorInstance,
                                                                                        int groupId,
                                                                                        uint numInstances,
                                                                                        [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2)] ModelEntityId[] instances,
                                                                                        [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2)] EltadorResult[] results = null);

    /// <summary>
    /// callback defaults to null. The function has no out parameter, so without a callback nothing
    /// on the managed side can receive the bounding box.
    /// </summary>
    [DllImport(Lib)]
    public static extern EltadorResult Eltador_GetEntityGroupBoundingBox(nint eltadorInstance,
                                                                         int groupId,
                                                                         EltadorAPI.EltadorCallbackEntityGroupBoundingBox callback = null);

    /// <summary>
    /// Like the other enter and leave pairs here, this one has no managed record of which mode is
    /// active, so the caller tracks that itself.
    /// </summary>
    [DllImport(Lib)]
    public static extern EltadorResult Eltador_EnterSceneInteractionMode(nint eltadorInstance);

    [DllImport(Lib)]
    public static extern EltadorResult Eltador_LeaveSceneInteractionMode(nint eltadorInstance);

    /// <summary>
    /// entityInstances, highlightParams and results are raw pointers, with numInstances entries
    /// each. The caller allocates or pins them, and they must stay valid until the call returns.
    /// The other highlight functions below follow the same rule.
    /// </summary>
    [DllImport(Lib)]
    public static extern EltadorResult Eltador_SetEntityHighlights(nint eltadorInstance,
                                                                   SceneEntityType entityType,
                                                                   uint numInstances,
                                                                   nint entityInstances,
                                                                   EntityVisualEffects visualEffectType,
                                                                   nint highlightParams,
                                                                   nint results);

    /// <summary>
    /// Follows the same raw-pointer rule as Eltador_SetEntityHighlights, but takes no highlight
    /// parameters.
    /// </summary>
    [DllImport(Lib)]
    public static extern EltadorResult Eltador_RemoveEntityHighlights(nint eltadorInstance,
                                                                      SceneEntityType entityType,
                                                                      uint numInstances,
                                                                      nint entityInstances,
                                                                      nint results);

    /// <summary>
    /// Takes no entity type argument. Otherwise the model, placeholder and general variants share
    /// the raw-pointer layout described for Eltador_SetEntityHighlights.
    /// </summary>
    [DllImport(Lib)]
    public static extern EltadorResult Eltador_SetModelHighlights(nint eltadorInstance,
                                                                  uint numInstances,
                                                                  nint modelInstances,
                                                                  EntityVisualEffects visualEffectType,
                                                                  nint highlightParams,
                                                                  nint results);

    [DllImport(Lib)]
    public static extern EltadorResult Eltador_RemoveModelHighlights(nint eltadorInstance,
                                                                     uint numInstances,
                                                                     nint modelInstances,
                                                                     nint results);

    [DllImport(Lib)]
    public static extern EltadorResult Eltador_SetPlaceholderHighlights(nint eltadorInstance,
                                                                        uint numInstances,
                                                                        nint placeholderInstances,
                                                                        EntityVisualEffects visualEffectType,
                                                                        nint highlightParams,
                                                                        nint results);

    [DllImport(Lib)]
    public static extern EltadorResult Eltador_RemovePlaceholderHighlights(nint eltadorInstance,
                                                                           uint numInstances,
                                                                           nint placeholderInstances,
                                                                           nint results);

    /// <summary>
    /// eventMask is a plain uint rather than an enum, so the caller combines the bits itself and no
    /// type check limits which bits are passed. onMouseOver defaults to null.
    /// </summary>
    [DllImport(Lib)]
    public static extern EltadorResult Eltador_SetOnEntityInteractionCallback(nint eltadorInstance,
                                                                              SceneEntityType entityType,
                                                                              int groupId,
                                                                              uint eventMask,
                                                                              EltadorAPI.EltadorCallbackMouseEntityInteractionEvent onMouseOver = null);

    /// <summary>
    /// Adds ignoreOtherEnitites, sent as a 4-byte BOOL, between eventMask and the callback. Every
    /// other argument matches Eltador_SetOnEntityInteractionCallback.
    /// </summary>
    [DllImport(Lib)]
    public static extern EltadorResult Eltador_SetOnEntityInteractionCallbackExtended(nint eltadorInstance,
                                                                                      SceneEntityType entityType,
                                                                                      int groupId,
                                                                                      uint eventMask,
                                                                                      bool ignoreOtherEnitites,
                                                                                      EltadorAPI.EltadorCallbackMouseEntityInteractionEvent onMouseOver = null);

    [DllImport(Lib)]
    public static extern EltadorResult Eltador_SetOnPlaceholderPlacedCallback(nint eltadorInstance,
                                                                              EltadorAPI.EltadorCallbackPlaceholderPlaced callback = null);

    [DllImport(Lib)]
    public static extern EltadorResult Eltador_SetPlaceholderVisibility(nint eltadorInstance,
                                                                        bool isVisible);

    /// <summary>
    /// placeholderId is a uint, the same id type Eltador_CreatePlaceholderModel takes.
    /// </summary>
    [DllImport(Lib)]
    public static extern EltadorResult Eltador_EnterSingleAssetPlacementMode(nint eltadorInstance,
                                                                             uint placeholderId);

    [DllImport(Lib)]
    public static extern EltadorResult Eltador_LeaveSingleAssetPlacementMode(nint eltadorInstance);

    /// <summary>
    /// Unlike single placement, entering multi placement takes no placeholder id. Placeholder ids
    /// are passed later to Eltador_GenerateAssetDistribution or
    /// Eltador_SetAssetDistributionParameters.
    /// </summary>
    [DllImport(Lib)]
    public static extern EltadorResult Eltador_EnterMultiAssetPlacementMode(nint eltadorInstance);

    [DllImport(Lib)]
    public static extern EltadorResult Eltador_ClearSelectedAssetPlacementArea(nint eltadorInstance);

    [DllImport(Lib)]
    public static extern EltadorResult Eltador_LeaveMultiAssetPlacementMode(nint eltadorInstance);

    [DllImport(Lib)]
    public static extern EltadorResult Eltador_SetAssetAreaSelectionMethod(nint eltadorInstance,
                                                                           MultiAssetPlacementAreaSelectionMethod selectionMethod);

    [DllImport(Lib)]
    public static extern EltadorResult Eltador_SetRectangleSelectionWidth(nint eltadorInstance,
                                                                          float width);

    /// <summary>
    /// This callback and the one set by Eltador_SetOnAreaSelectionChangedCallback have their own
    /// delegate types, and each delegate must be kept reachable separately.
    /// </summary>
    [DllImport(Lib)]
    public static extern EltadorResult Eltador_SetOnAreaSelectionStateChangedCallback(nint eltadorInstance,
                                                                                      EltadorAPI.EltadorCallbackAreaSelectionStateChanged callback);

    [DllImport(Lib)]
    public static extern EltadorResult Eltador_SetOnAreaSelectionChangedCallback(nint eltadorInstance,
                                                                                 EltadorAPI.EltadorCallbackAreaSelectionChanged callback);

    /// <summary>
    /// placeholderIds carries no SizeParamIndex. It is passed as a pointer to its first element, so
    /// numPlaceholders must not exceed its length. The same applies to
    /// Eltador_SetAssetDistributionParameters.
    /// </summary>
    [DllImport(Lib)]
    public static extern EltadorResult Eltador_GenerateAssetDistribution(nint eltadorInstance,
                                                                         MultiAssetPlacementDistributionType distributionType,
                                                                         uint numPlaceholders,
                                                                         uint[] placeholderIds,
                                                                         float density,
                                                                         bool isRandomRotationEnabled,
                                                                         float maximumOverlap,
                                                                         EltadorAPI.EltadorCallbackAssetDistributionGenerated callback);

    /// <summary>
    /// Shares the layout of Eltador_GenerateAssetDistribution but adds random scale and tilt values
    /// and a regenerate flag. It takes no callback, so it reports only through its return value.
    /// </summary>
    [DllImport(Lib)]
    public static extern EltadorResult Eltador_SetAssetDistributionParameters(nint eltadorInstance,
                                                                              MultiAssetPlacementDistributionType type,
                                                                              uint numPlaceholders,
                                                                              uint[] placeholderIds,
                                                                              float density,
                                                                              bool isRandomRotationEnabled,
                                                                              float randomScaleFactor,
                                                                              float randomTiltAngle,
                                                                              float maximumOverlap,
                                                                              bool regenerate);

    [DllImport(Lib)]
    public static extern EltadorResult Eltador_SetGroupTranslationCallback(nint eltadorInstance,
                                                                           EltadorAPI.EltadorCallbackGroupTranslationUpdate callback);

    /// <summary>
    /// Uses the same int group id as Eltador_CreateEntityGroup.
    /// </summary>
    [DllImport(Lib)]
    public static extern EltadorResult Eltador_EnterGroupTranslationMode(nint eltadorInstance,
                                                                         int groupId);

    /// <summary>
    /// Takes no group id, so the renderer handle alone identifies the translation mode being left.
    /// </summary>
    [DllImport(Lib)]
    public static extern EltadorResult Eltador_LeaveGroupTranslationMode(nint eltadorInstance);

    [DllImport(Lib)]
    public static extern EltadorResult Eltador_CancelGroupTranslation(nint eltadorInstance);

    [DllImport(Lib)]
    public static extern EltadorResult Eltador_SetGroupTranslationDirection(nint eltadorInstance,
                                                                            GroupTranslationDirection direction);

    /// <summary>
    /// rotationPivot is a GlmSharp vec3 passed by value, so native code receives it as a struct of
    /// three floats in field order.
    /// </summary>
    [DllImport(Lib)]
    public static extern EltadorResult Eltador_ShowGroupRotationMarker(nint eltadorInstance,
                                                                       vec3 rotationPivot);

    [DllImport(Lib)]
    public static extern EltadorResult Eltador_HideGroupRotationMarker(nint eltadorInstance);

    /// <summary>
    /// The vectors are passed by ref only to hand the native side a pointer. The interface wrapper
    /// passes copies, so its callers never see native writes to them.
    /// </summary>
    [DllImport(Lib)]
    public static extern EltadorResult Eltador_ComposeTransformationMatrix(nint apiInstance,
                                                                           ref vec3 translation,
                                                                           ref vec3 rotation,
                                                                           ref vec3 scale,
                                                                           out mat4 transformation);

    /// <summary>
    /// Needs only the API handle. The matrix goes by ref, so native code gets a pointer to the
    /// caller's mat4, and the three vectors come back through out pointers. GlmSharp's field order
    /// must match the native matrix and vector layouts.
    /// </summary>
    [DllImport(Lib)]
    public static extern EltadorResult Eltador_DecomposeTransformationMatrix(nint apiInstance,
                                                                             ref mat4 transformation,
                                                                             out vec3 translation,
                                                                             out vec3 rotation,
                                                                             out vec3 scale);

    [DllImport(Lib)]
    public static extern EltadorResult Eltador_EnterDragAreaSelectionMode(nint eltadorInstance);

    [DllImport(Lib)]
    public static extern EltadorResult Eltador_LeaveDragAreaSelectionMode(nint eltadorInstance);

    /// <summary>
    /// Takes the same entityType, groupId and uint eventMask arguments as
    /// Eltador_SetOnEntityInteractionCallback, with a drag-selection delegate that defaults to
    /// null.
    /// </summary>
    [DllImport(Lib)]
    public static extern EltadorResult Eltador_SetOnDragSelectionUpdateCallback(nint eltadorInstance,
                                                                                SceneEntityType entityType,
                                                                                int groupId,
                                                                                uint eventMask,
                                                                                EltadorAPI.EltadorCallbackOnUpdateDragAreaSelection onDragSelectionUpdated = null);

    /// <summary>
    /// This click registration and the mouse-move registration after it each need their own live
    /// delegate. Keeping one alive does nothing for the other.
    /// </summary>
    [DllImport(Lib)]
    public static extern EltadorResult Eltador_SetInvalidSurfaceClickCallback(nint eltadorInstance,
                                                                              EltadorAPI.EltadorCallbackAssetPlacementInvalidSurfaceClick callback);

    [DllImport(Lib)]
    public static extern EltadorResult Eltador_SetMouseMoveAfterInvalidSurfaceClickCallback(nint eltadorInstance,
                                                                                            EltadorAPI.EltadorCallbackAssetPlacementMouseMoveAfterInvalidSurfaceClick callback);

    /// <summary>
    /// entityInstanceIds has no SizeParamIndex, so entityCount must not exceed its length.
    /// </summary>
    [DllImport(Lib)]
    public static extern EltadorResult Eltador_GetCameraFocusedOnEntities(nint eltadorInstance,
                                                                          CameraChangeMode allowedCameraChanges,
                                                                          uint entityCount,
                                                                          EntityTypeInstanceId[] entityInstanceIds,
                                                                          out EltadorAPI.CameraParams cameraParams);

    /// <summary>
    /// radius is a float sent by value. Brush mode changes are reported separately, through the
    /// delegate given to Eltador_SetBrushModeSwitchCallback.
    /// </summary>
    [DllImport(Lib)]
    public static extern EltadorResult Eltador_SetBrushRadius(nint eltadorInstance,
                                                              float radius);

    [DllImport(Lib)]
    public static extern EltadorResult Eltador_SetBrushModeSwitchCallback(nint eltadorInstance,
                                                                          EltadorAPI.EltadorCallbackBrushModeSwitch callback);

    /// <summary>
    /// PlaceholderGeometryParams is passed by pointer through in. placeholderId is the uint that
    /// the placement, edit and removal functions use to name this model.
    /// </summary>
    [DllImport(Lib)]
    public static extern EltadorResult Eltador_CreatePlaceholderModel(nint eltadorInstance,
                                                                      uint placeholderId,
                                                                      in PlaceholderGeometryParams geometry);

    [DllImport(Lib)]
    public static extern EltadorResult Eltador_RemovePlaceholderModel(nint eltadorInstance,
                                                                      uint placeholderId);

    [DllImport(Lib)]
    public static extern EltadorResult Eltador_RemoveAllPlaceholders(nint eltadorInstance);

    /// <summary>
    /// Uses the same array layout as Eltador_AddModelInstances, with PlaceholderInstanceParams in
    /// place of ModelInstanceParams. numInstances, parameter 1, sizes all three arrays.
    /// </summary>
    [DllImport(Lib)]
    public static extern EltadorResult Eltador_AddPlaceholderInstances(nint eltadorInstance,
                                                                       uint numInstances,
                                                                       [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] ModelEntityId[] instances,
                                                                       [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] PlaceholderInstanceParams[] instanceParams,
                                                                       [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] EltadorResult[] results = null);

    [DllImport(Lib)]
    public static extern EltadorResult Eltador_RemovePlaceholderInstances(nint eltadorInstance,
                                                                          uint numInstances,
                                                                          [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] ModelEntityId[] instances,
                                                                          [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] EltadorResult[] results = null);

    [DllImport(Lib)]
    public static extern EltadorResult Eltador_SetMinimalPlaceholderScale(nint eltadorInstance, float minimalScale);

    [DllImport(Lib)]
    public static extern EltadorResult Eltador_SetPlaceholderRotationSnapping(nint eltadorInstance,
                                                                              float snappingAngle);

    [DllImport(Lib)]
    public static extern EltadorResult Eltador_SetOnPlaceholderTransformationStatusChangedCallback(nint eltadorInstance,
                                                                                                  EltadorAPI.EltadorCallbackPlaceholderTransformationStatusChanged callback = null);

    [DllImport(Lib)]
    public static extern EltadorResult Eltador_SetOnPlaceholderTransformedCallback(nint eltadorInstance,
                                                                                   EltadorAPI.EltadorCallbackPlaceholderTransformed callback = null);

    /// <summary>
    /// placeholderId and instanceId together address one placeholder instance. editKind crosses as
    /// the underlying integer of PlaceholderEditKind.
    /// </summary>
    [DllImport(Lib)]
    public static extern EltadorResult Eltador_EnterPlaceholderEditMode(nint eltadorInstance,
                                                                        uint placeholderId,
                                                                        uint instanceId,
                                                                        PlaceholderEditKind editKind);

    [DllImport(Lib)]
    public static extern EltadorResult Eltador_LeavePlaceholderEditMode(nint eltadorInstance);

    /// <summary>
    /// Reads one placeholder instance's matrix into the caller's mat4 through a pointer, so the
    /// GlmSharp field order must match the native matrix layout.
    /// </summary>
    [DllImport(Lib)]
    public static extern EltadorResult Eltador_GetPlaceholderTransformation(nint eltadorInstance,
                                                                            uint placeholderId,
                                                                            uint instanceId,
                                                                            out mat4 transformation);

    /// <summary>
    /// The matrix is passed by value, so native code receives a full copy of its 16 floats in the
    /// arguments rather than a pointer.
    /// </summary>
    [DllImport(Lib)]
    public static extern EltadorResult Eltador_CancelCurrentPlaceholderTransformation(nint eltadorInstance,
                                                                                      mat4 transformationToSet);

    /// <summary>
    /// numInstances is parameter 1 and sizes both out arrays. The marshaler copies that many
    /// entries and frees the native buffers with CoTaskMemFree.
    /// </summary>
    [DllImport(Lib)]
    public static extern EltadorResult Eltador_GetCurrentPlaceholders(nint eltadorInstance,
                                                                      out uint numInstances,
                                                                      [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] out ModelEntityId[] instances,
                                                                      [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] out PlaceholderTransformation[] transformations);

    /// <summary>
    /// queryHandle is passed by ref, so the native side can write a handle back into the caller's
    /// variable.
    /// </summary>
    [DllImport(Lib)]
    public static extern EltadorResult Eltador_QueryIntersectionsOfGroup(nint eltadorInstance,
                                                                         int groupId,
                                                                         ref int queryHandle,
                                                                         EltadorAPI.EltadorCallbackGroupIntersectionsComputed callback = null);

    /// <summary>
    /// customData defaults to zero and is handed over unchanged as a pointer-sized value. callback
    /// defaults to null, and with no out parameter nothing managed would then receive the paths.
    /// </summary>
    [DllImport(Lib)]
    public static extern EltadorResult Eltador_RequestFootprintPaths(nint eltadorInstance,
                                                                     EltadorAPI.EltadorCallbackFootprintPaths callback = null,
                                                                     nint customData = default);

    /// <summary>
    /// Takes ten arguments after the handle, four of them bools sent as 4-byte BOOLs. posX and posY
    /// are ints, while the relative and absolute positions are floats. Because many adjacent
    /// arguments share a type, a swapped order compiles without complaint, so the order must match
    /// the native signature exactly.
    /// </summary>
    [DllImport(Lib)]
    public static extern EltadorResult Eltador_AddMouseDelta(nint eltadorInstance,
                                                             int posX,
                                                             int posY,
                                                             bool leftMousePressed,
                                                             bool rightMousePressed,
                                                             bool middleMousePressed,
                                                             float relativePosX,
                                                             float relativePosY,
                                                             float absolutePosX,
                                                             float absolutePosY,
                                                             bool eventWithinWindow);

    /// <summary>
    /// wheelDelta is a signed int, so negative values can be sent. The button flags and positions
    /// follow the same order as in Eltador_AddMouseDelta, without the integer position or the
    /// in-window flag.
    /// </summary>
    [DllImport(Lib)]
    public static extern EltadorResult Eltador_AddWheelDelta(nint eltadorInstance,
                                                             int wheelDelta,
                                                             bool leftMousePressed,
                                                             bool rightMousePressed,
                                                             bool middleMousePressed,
                                                             float relativePosX,
                                                             float relativePosY,
                                                             float absolutePosX,
                                                             float absolutePosY);

    /// <summary>
    /// The four mouse handlers share this exact signature, so routing an event to the wrong one
    /// still compiles and shows up only in behaviour. button is a ushort, and the three bools carry
    /// the pressed state of each button.
    /// </summary>
    [DllImport(Lib)]
    public static extern EltadorResult Eltador_HandleMouseDown(nint eltadorInstance,
                                                               ushort button,
                                                               bool leftMousePressed,
                                                               bool rightMousePressed,
                                                               bool middleMousePressed,
                                                               float relativePosX,
                                                               float relativePosY,
                                                               float absolutePosX,
                                                               float absolutePosY);

    [DllImport(Lib)]
    public static extern EltadorResult Eltador_HandleMouseClick(nint eltadorInstance,
                                                                ushort button,
                                                                bool leftMousePressed,
                                                                bool rightMousePressed,
                                                                bool middleMousePressed,
                                                                float relativePosX,
                                                                float relativePosY,
                                                                float absolutePosX,
                                                                float absolutePosY);

    [DllImport(Lib)]
    public static extern EltadorResult Eltador_HandleMouseDoubleclick(nint eltadorInstance,
                                                                      ushort button,
                                                                      bool leftMousePressed,
                                                                      bool rightMousePressed,
                                                                      bool middleMousePressed,
                                                                      float relativePosX,
                                                                      float relativePosY,
                                                                      float absolutePosX,
                                                                      float absolutePosY);

    [DllImport(Lib)]
    public static extern EltadorResult Eltador_HandleMouseRelease(nint eltadorInstance,
                                                                  ushort button,
                                                                  bool leftMousePressed,
                                                                  bool rightMousePressed,
                                                                  bool middleMousePressed,
                                                                  float relativePosX,
                                                                  float relativePosY,
                                                                  float absolutePosX,
                                                                  float absolutePosY);

    /// <summary>
    /// key is a raw ushort rather than a KeyScancode, so no enum type check applies.
    /// Eltador_HandleKeyUp takes the key the same way.
    /// </summary>
    [DllImport(Lib)]
    public static extern EltadorResult Eltador_HandleKeyDownSeparate(nint eltadorInstance,
                                                                     ushort key);

    [DllImport(Lib)]
    public static extern EltadorResult Eltador_HandleKeyUp(nint eltadorInstance,
                                                           ushort key);

    /// <summary>
    /// With the default DllImport CharSet (Ansi), a char is sent as a single ANSI byte. Only
    /// characters representable in the current ANSI code page arrive unchanged.
    /// </summary>
    [DllImport(Lib)]
    public static extern EltadorResult Eltador_HandleCharacter(nint eltadorInstance,
                                                               char character);

    // Streaming API

    [DllImport(Lib)]
    public static extern EltadorResult Eltador_GetIsHeadlessModeEnabled(nint eltadorInstance, out bool isEnabled);

    /// <summary>
    /// The callback and userData are handed to native code for the life of the stream. Keep the
    /// delegate reachable until Eltador_StopStreaming has returned for this handle.
    /// </summary>
    [DllImport(Lib)]
    public static extern EltadorResult Eltador_StartStreaming(nint eltadorInstance,
                                                              in EltadorStreamingConfig config,
                                                              EltadorAPI.EltadorStreamingCallbackProc callback,
                                                              nint userData,
                                                              out EltadorStreamingHandle handle);

    /// <summary>
    /// The streaming handle goes by value, as returned from Eltador_StartStreaming, and the
    /// information struct is written through a pointer to the caller's variable.
    /// </summary>
    [DllImport(Lib)]
    public static extern EltadorResult Eltador_GetStreamInformation(nint eltadorInstance,
                                                                    EltadorStreamingHandle handle,
                                                                    out EltadorStreamInformation info);

    [DllImport(Lib)]
    public static extern EltadorResult Eltador_StopStreaming(nint eltadorInstance,
                                                             EltadorStreamingHandle handle);

    /// <summary>
    /// The delegate must remain reachable until the single frame has been delivered, because
    /// delivery can happen after this call returns.
    /// </summary>
    [DllImport(Lib)]
    public static extern EltadorResult Eltador_GetSingleFrame(nint eltadorInstance,
                                                              in EltadorSingleFrameConfig config,
                                                              EltadorAPI.EltadorStreamingCallbackProc callback,
                                                              nint userData);

    [DllImport(Lib)]
    public static extern EltadorResult Eltador_ShowUpdateIndicator(nint eltadorInstance,
                                                                   bool showUpdateIndicator);

    /// <summary>
    /// eventMask is typed as BoundingBoxFlags, unlike the plain uint masks of the entity
    /// interaction functions. userData is handed over unchanged as a pointer-sized value.
    /// </summary>
    [DllImport(Lib)]
    public static extern EltadorResult Eltador_RegisterBoundingBoxCallback(nint eltadorInstance,
                                                                           BoundingBoxFlags eventMask,
                                                                           EltadorAPI.BoundingBoxCallbackProc boundingBoxCallback,
                                                                           nint userData);


    // Host Memory API
    [DllImport(Lib)]
    public static extern EltadorResult Eltador_StartHostMemoryScreenshotCapturing(nint eltadorInstance,
                                                        LayeredHostMemory.NativeMemory outputLayeredHostMemory,
                                                        EltadorAPI.EltadorCallbackProc onFinished);

    /// <summary>
    /// Needs only the API handle. The 64-bit value is written through a pointer to the caller's
    /// variable.
    /// </summary>
    [DllImport(Lib)]
    public static extern EltadorResult Eltador_RetrieveGpuMemoryAvailable(nint apiInstance, out ulong availableMemory);

    // Client Profile

    [DllImport(Lib, CharSet = CharSet.Ansi)]
    public static extern string Eltador_GetClientProfileString(nint apiInstance);

    /// <summary>
    /// This shared forwarding instance is what callers get by default. Code that consumes
    /// IEltadorApiNative can be handed another implementation instead of calling the externs
    /// directly.
    /// </summary>
    public static IEltadorApiNative DefaultInterface { get; } = new NativeApiInterface();

    /// <summary>
    /// Forwards each interface member one-to-one to the matching extern, with no checks or
    /// conversions. The only difference is that some in, ref and by-value parameters are adapted to
    /// the interface's signatures.
    /// </summary>
    private partial class NativeApiInterface : IEltadorApiNative     
    {
        /// <summary>
        /// Default values declared on this class's methods apply only to calls made through the
        /// class type. The class is private and reached through DefaultInterface as
        /// IEltadorApiNative, so callers using that property get the interface's declared defaults
        /// instead. Every method returns the extern's result exactly as received.
        /// </summary>
        public EltadorResult Eltador_ActivateHoverEffect(nint eltadorInstance, uint modelId, uint instanceId)     
        {
            return EltadorNativeApi.Eltador_ActivateHoverEffect(eltadorInstance, modelId, instanceId);
        }
        public EltadorResult Eltador_ActivateSelectionEffect(nint eltadorInstance, uint modelId, uint instanceId)     
        {
            return EltadorNativeApi.Eltador_ActivateSelectionEffect(eltadorInstance, modelId, instanceId);
        }
        public EltadorResult Eltador_AddAnnotation(nint eltadorInstance, in Annotation annotation)     
        {
            // The in argument forwards the caller's reference without a copy in this method, so
            // the reference reaching the marshaler is the one the original caller supplied.
            return EltadorNativeApi.Eltador_AddAnnotation(eltadorInstance, in annotation);
        }
        public EltadorResult Eltador_AddLight(nint eltadorInstance, uint uniqueId, in EltadorAPI.LightParams_Ptr lightParams)     
        {
            return EltadorNativeApi.Eltador_AddLight(eltadorInstance, uniqueId, in lightParams);
        }
        public EltadorResult Eltador_AddMaterial(nint eltadorInstance, uint uniqueId, in MaterialParameter mparams, in TextureParams_Ptr texParams)     
        {
            return EltadorNativeApi.Eltador_AddMaterial(eltadorInstance, uniqueId, in mparams, in texParams);
        }
        public EltadorResult Eltador_AddModelInstance(nint eltadorInstance, uint modelDataId, uint modelInstanceId, in ModelInstanceParams modelInstanceParams)     
        {
            return EltadorNativeApi.Eltador_AddModelInstance(eltadorInstance, modelDataId, modelInstanceId, in modelInstanceParams);
        }
        /// <summary>
        /// The arrays are forwarded as references, not copied. A null results array stays null and
        /// reaches native code as a null pointer.
        /// </summary>
        public EltadorResult Eltador_AddModelInstances(nint eltadorInstance, uint numInstances, ModelEntityId[] instances, ModelInstanceParams[] instanceParams, EltadorResult[] results = null)     
        {
            return EltadorNativeApi.Eltador_AddModelInstances(eltadorInstance, numInstances, instances, instanceParams, results);
        }
        public EltadorResult Eltador_AddModelInstancesToEntityGroup(nint eltadorInstance, int groupId, uint numInstances, ModelEntityId[] instances, EltadorResult[] results = null)     
        {
            return EltadorNativeApi.Eltador_AddModelInstancesToEntityGroup(eltadorInstance, groupId, numInstances, instances, results);
        }
        public EltadorResult Eltador_AddMouseDelta(nint eltadorInstance, int posX, int posY, bool leftMousePressed, bool rightMousePressed, bool middleMousePressed, float relativePosX, float relativePosY, float absolutePosX, float absolutePosY, bool eventWithinWindow)     
        {
            return EltadorNativeApi.Eltador_AddMouseDelta(eltadorInstance, posX, posY, leftMousePressed, rightMousePressed, middleMousePressed, relativePosX, relativePosY, absolutePosX, absolutePosY, eventWithinWindow);
        }
        public EltadorResult Eltador_AddPlaceholderInstances(nint eltadorInstance, uint numInstances, ModelEntityId[] instances, PlaceholderInstanceParams[] instanceParams, EltadorResult[] results = null)     
        {
            return EltadorNativeApi.Eltador_AddPlaceholderInstances(eltadorInstance, numInstances, instances, instanceParams, results);
        }
        public EltadorResult Eltador_AddPlaceholderInstancesToEntityGroup(nint eltadorInstance, int groupId, uint numInstances, ModelEntityId[] instances, EltadorResult[] results = null)     
        {
            return EltadorNativeApi.Eltador_AddPlaceholderInstancesToEntityGroup(eltadorInstance, groupId, numInstances, instances, results);
        }
        /// <summary>
        /// SoundSourceParams_Ptr arrives by value, so this method works on its own copy, which is
        /// then copied again into the native call's arguments.
        /// </summary>
        public EltadorResult Eltador_AddSoundSource(nint eltadorInstance, EltadorAPI.SoundSourceParams_Ptr soundSource)     
        {
            return EltadorNativeApi.Eltador_AddSoundSource(eltadorInstance, soundSource);
        }
        /// <summary>
        /// name is passed on as a managed string. The conversion through
        /// CrossPlatformStringMarshaler happens only inside the extern call.
        /// </summary>
        public EltadorResult Eltador_AddView(nint eltador, int id, string name, in SceneParams sceneParams)     
        {
            return EltadorNativeApi.Eltador_AddView(eltador, id, name, in sceneParams);
        }
        public EltadorResult Eltador_AddWheelDelta(nint eltadorInstance, int wheelDelta, bool leftMousePressed, bool rightMousePressed, bool middleMousePressed, float relativePosX, float relativePosY, float absolutePosX, float absolutePosY)     
        {
            return EltadorNativeApi.Eltador_AddWheelDelta(eltadorInstance, wheelDelta, leftMousePressed, rightMousePressed, middleMousePressed, relativePosX, relativePosY, absolutePosX, absolutePosY);
        }
        public EltadorResult Eltador_BeginUpdateWorld(nint eltadorInstance)     
        {
            return EltadorNativeApi.Eltador_BeginUpdateWorld(eltadorInstance);
        }
        /// <summary>
        /// Both structs arrive and leave by value, so the caller's instances are never exposed to
        /// native writes.
        /// </summary>
        public EltadorResult Eltador_BuildingPerformanceCreateOrModifyRoom(nint eltador, uint roomId, PlaceholderTransformation transformation, BuildingPerformanceGeometryParams roomParams, uint performanceId)     
        {
            return EltadorNativeApi.Eltador_BuildingPerformanceCreateOrModifyRoom(eltador, roomId, transformation, roomParams, performanceId);
        }
        public EltadorResult Eltador_BuildingPerformanceDeleteRoom(nint eltador, uint roomId)     
        {
            return EltadorNativeApi.Eltador_BuildingPerformanceDeleteRoom(eltador, roomId);
        }
        public EltadorResult Eltador_BuildingPerformanceDeleteAllRooms(nint eltador)     
        {
            return EltadorNativeApi.Eltador_BuildingPerformanceDeleteAllRooms(eltador);
        }
        /// <summary>
        /// colorTable is forwarded as a raw pointer. This method neither allocates nor pins it, so
        /// the caller keeps the table valid across the call.
        /// </summary>
        public EltadorResult Eltador_BuildingPerformanceSetColorTable(nint eltador, uint performanceBinCount, nint colorTable)     
        {
            return EltadorNativeApi.Eltador_BuildingPerformanceSetColorTable(eltador, performanceBinCount, colorTable);
        }
        public EltadorResult Eltador_CancelCapturing(nint eltador)     
        {
            return EltadorNativeApi.Eltador_CancelCapturing(eltador);
        }
        /// <summary>
        /// The mat4 is copied once into this method and again into the native call, so the caller's
        /// matrix stays untouched.
        /// </summary>
        public EltadorResult Eltador_CancelCurrentPlaceholderTransformation(nint eltadorInstance, mat4 transformationToSet)     
        {
            return EltadorNativeApi.Eltador_CancelCurrentPlaceholderTransformation(eltadorInstance, transformationToSet);
        }
        /// <summary>
        /// The out arrays are created by the marshaler inside the extern call and flow straight
        /// into the caller's variables, with no second copy made here.
        /// </summary>
        public EltadorResult Eltador_GetCurrentPlaceholders(nint eltadorInstance, out uint numInstances, out ModelEntityId[] instances, out PlaceholderTransformation[] transformations)
        {
            return EltadorNativeApi.Eltador_GetCurrentPlaceholders(eltadorInstance, out numInstances, out instances, out transformations);
        }
        public EltadorResult Eltador_CancelGroupTranslation(nint eltadorInstance)     
        {
            return EltadorNativeApi.Eltador_CancelGroupTranslation(eltadorInstance);
        }
        public VideoCheckResult Eltador_CheckVideoTextureSupport(nint apiInstance, string videoPath)     
        {
            return EltadorNativeApi.Eltador_CheckVideoTextureSupport(apiInstance, videoPath);
        }
        public EltadorResult Eltador_ClearSelectedAssetPlacementArea(nint eltadorInstance)     
        {
            return EltadorNativeApi.Eltador_ClearSelectedAssetPlacementArea(eltadorInstance);
        }
        public EltadorResult Eltador_ClearWorld(nint eltadorInstance)     
        {
            return EltadorNativeApi.Eltador_ClearWorld(eltadorInstance);
        }
        /// <summary>
        /// The by-value vec3 arguments are local copies, and ref passes their addresses to native
        /// code. Any native writes to them are discarded.
        /// </summary>
        public EltadorResult Eltador_ComposeTransformationMatrix(nint apiInstance, vec3 translation, vec3 rotation, vec3 scale, out mat4 transformation)     
        {
            return EltadorNativeApi.Eltador_ComposeTransformationMatrix(apiInstance, ref translation, ref rotation, ref scale, out transformation);
        }
        /// <summary>
        /// The native buffer pointer and its length pass straight back to the caller. This method
        /// neither copies the bytes nor releases the pointer.
        /// </summary>
        public EltadorResult Eltador_ConvertToPng(nint apiInstance, byte[] imageBytes, int bytesCount, out nint convertedImageBytes, out int convertedImageBytesCount)     
        {
            return EltadorNativeApi.Eltador_ConvertToPng(apiInstance, imageBytes, bytesCount, out convertedImageBytes, out convertedImageBytesCount);
        }
        public EltadorResult Eltador_CreateEntityGroup(nint eltadorInstance, int groupId)     
        {
            return EltadorNativeApi.Eltador_CreateEntityGroup(eltadorInstance, groupId);
        }
        public EltadorResult Eltador_CreateKeyframe(nint eltador, in Keyframe keyframe, int index = -1)     
        {
            return EltadorNativeApi.Eltador_CreateKeyframe(eltador, in keyframe, index);
        }
        public EltadorResult Eltador_CreateModelFromAssetFile(nint eltadorInstance, uint modelDataId, string filename, FamilyClass usageType)     
        {
            return EltadorNativeApi.Eltador_CreateModelFromAssetFile(eltadorInstance, modelDataId, filename, usageType);
        }
        public EltadorResult Eltador_CreateModelFromGeometry(nint eltadorInstance, uint modelDataId, in ModelGeometryParams modelGeometryParams)
        {
            return EltadorNativeApi.Eltador_CreateModelFromGeometry(eltadorInstance, modelDataId, in modelGeometryParams);
        }
        public EltadorResult Eltador_CreateModelFromGeometryExtended(nint eltadorInstance, uint modelDataId, in ModelGeometryParamsExtended modelGeometryParamsExtended)     
        {
            return EltadorNativeApi.Eltador_CreateModelFromGeometryExtended(eltadorInstance, modelDataId, in modelGeometryParamsExtended);
        }
        /// <summary>
        /// The interface takes the parameters by readonly reference, but the extern takes them by
        /// value, so a copy is passed.
        /// </summary>
        public EltadorResult Eltador_CreateModelFromRPCData(nint eltadorInstance, uint modelDataId, in ModelRpcParams rpcDataParams)     
        {
            return EltadorNativeApi.Eltador_CreateModelFromRPCData(eltadorInstance, modelDataId, rpcDataParams);
        }
        public EltadorResult Eltador_CreatePlaceholderModel(nint eltadorInstance, uint placeholderId, in PlaceholderGeometryParams geometry)     
        {
            return EltadorNativeApi.Eltador_CreatePlaceholderModel(eltadorInstance, placeholderId, in geometry);
        }
        public EltadorResult Eltador_DeactivateAllHoverEffects(nint eltadorInstance)     
        {
            return EltadorNativeApi.Eltador_DeactivateAllHoverEffects(eltadorInstance);
        }
        public EltadorResult Eltador_DeactivateAllSelectionEffects(nint eltadorInstance)     
        {
            return EltadorNativeApi.Eltador_DeactivateAllSelectionEffects(eltadorInstance);
        }
        public EltadorResult Eltador_DeactivateHoverEffect(nint eltadorInstance, uint modelId, uint instanceId)     
        {
            return EltadorNativeApi.Eltador_DeactivateHoverEffect(eltadorInstance, modelId, instanceId);
        }
        public EltadorResult Eltador_DeactivateSelectionEffect(nint eltadorInstance, uint modelId, uint instanceId)     
        {
            return EltadorNativeApi.Eltador_DeactivateSelectionEffect(eltadorInstance, modelId, instanceId);
        }
        /// <summary>
        /// The matrix is a local copy, so native writes through ref do not reach the caller.
        /// </summary>
        public EltadorResult Eltador_DecomposeTransformationMatrix(nint apiInstance, mat4 transformation, out vec3 translation, out vec3 rotation, out vec3 scale)     
        {
            return EltadorNativeApi.Eltador_DecomposeTransformationMatrix(apiInstance, ref transformation, out translation, out rotation, out scale);
        }
        public EltadorResult Eltador_DeleteAllKeyframes(nint eltador)     
        {
            return EltadorNativeApi.Eltador_DeleteAllKeyframes(eltador);
        }
        public EltadorResult Eltador_DeleteKeyframe(nint eltador, int index)     
        {
            return EltadorNativeApi.Eltador_DeleteKeyframe(eltador, index);
        }
        public BumpMapKind Eltador_DetectBumpMapType(nint apiInstance, string filename)     
        {
            return EltadorNativeApi.Eltador_DetectBumpMapType(apiInstance, filename);
        }
        /// <summary>
        /// imageBytes is forwarded as a reference, and pinning happens inside the extern call.
        /// bytesCount is not compared with the array length here, so the caller keeps the two
        /// consistent.
        /// </summary>
        public BumpMapKind Eltador_DetectBumpMapTypeFromBuffer(nint apiInstance, byte[] imageBytes, int bytesCount, string mimeType)     
        {
            return EltadorNativeApi.Eltador_DetectBumpMapTypeFromBuffer(apiInstance, imageBytes, bytesCount, mimeType);
        }
        public EltadorResult Eltador_EndUpdateWorld(nint eltadorInstance)     
        {
            return EltadorNativeApi.Eltador_EndUpdateWorld(eltadorInstance);
        }
        public EltadorResult Eltador_EnterDragAreaSelectionMode(nint eltadorInstance)     
        {
            return EltadorNativeApi.Eltador_EnterDragAreaSelectionMode(eltadorInstance);
        }
        public EltadorResult Eltador_EnterGroupTranslationMode(nint eltadorInstance, int groupId)     
        {
            return EltadorNativeApi.Eltador_EnterGroupTranslationMode(eltadorInstance, groupId);
        }
        public EltadorResult Eltador_EnterKeyframe(nint eltador, int index)     
        {
            return EltadorNativeApi.Eltador_EnterKeyframe(eltador, index);
        }
        public EltadorResult Eltador_EnterMultiAssetPlacementMode(nint eltadorInstance)     
        {
            return EltadorNativeApi.Eltador_EnterMultiAssetPlacementMode(eltadorInstance);
        }
        public EltadorResult Eltador_EnterPlaceholderEditMode(nint eltadorInstance, uint placeholderId, uint instanceId, PlaceholderEditKind editKind)     
        {
            return EltadorNativeApi.Eltador_EnterPlaceholderEditMode(eltadorInstance, placeholderId, instanceId, editKind);
        }
        public EltadorResult Eltador_EnterSceneInteractionMode(nint eltadorInstance)     
        {
            return EltadorNativeApi.Eltador_EnterSceneInteractionMode(eltadorInstance);
        }
        public EltadorResult Eltador_EnterSingleAssetPlacementMode(nint eltadorInstance, uint placeholderId)     
        {
            return EltadorNativeApi.Eltador_EnterSingleAssetPlacementMode(eltadorInstance, placeholderId);
        }
        public EltadorResult Eltador_ExecuteConsoleCommand(nint eltadorInstance, string command, bool waitForExecution = false)     
        {
            return EltadorNativeApi.Eltador_ExecuteConsoleCommand(eltadorInstance, command, waitForExecution);
        }
        public EltadorResult Eltador_ExtractSkyboxParameters(nint apiInstance, string filename, out EltadorAPI.SkyboxParams skyboxParams)     
        {
            return EltadorNativeApi.Eltador_ExtractSkyboxParameters(apiInstance, filename, out skyboxParams);
        }
        /// <summary>
        /// placeholderIds is forwarded unchanged, and numPlaceholders is not compared with its
        /// length here, so the caller keeps the count and the array consistent.
        /// </summary>
        public EltadorResult Eltador_GenerateAssetDistribution(nint eltadorInstance, MultiAssetPlacementDistributionType distributionType, uint numPlaceholders, uint[] placeholderIds, float density, bool isRandomRotationEnabled, float maximumOverlap, EltadorAPI.EltadorCallbackAssetDistributionGenerated callback)     
        {
            return EltadorNativeApi.Eltador_GenerateAssetDistribution(eltadorInstance, distributionType, numPlaceholders, placeholderIds, density, isRandomRotationEnabled, maximumOverlap, callback);
        }
        public EltadorResult Eltador_SetAssetDistributionParameters(nint eltadorInstance, MultiAssetPlacementDistributionType type, uint numPlaceholders, uint[] placeholderIds, float density, bool isRandomRotationEnabled, float randomScaleFactor, float randomTiltAngle, float maximumOverlap, bool regenerate)     
        {
            return EltadorNativeApi.Eltador_SetAssetDistributionParameters(eltadorInstance, type, numPlaceholders, placeholderIds, density, isRandomRotationEnabled, randomScaleFactor, randomTiltAngle, maximumOverlap, regenerate);
        }
        public EltadorResult Eltador_GenerateVideoThumbnail(nint apiInstance, string videoPath, string thumbnailOutputPath)     
        {
            return EltadorNativeApi.Eltador_GenerateVideoThumbnail(apiInstance, videoPath, thumbnailOutputPath);
        }
        /// <summary>
        /// out parameters are forwarded as the caller's own variables, so native writes land there
        /// directly and no temporary is used in this method. The other out forwards in this class
        /// work the same way.
        /// </summary>
        public EltadorResult Eltador_GetCamera(nint eltador, out EltadorAPI.CameraParams cameraParams)     
        {
            return EltadorNativeApi.Eltador_GetCamera(eltador, out cameraParams);
        }
        public EltadorResult Eltador_GetDate(nint eltadorInstance, out EltadorAPI.TimeData timeData)     
        {
            return EltadorNativeApi.Eltador_GetDate(eltadorInstance, out timeData);
        }
        public EltadorResult Eltador_GetEnteredKeyframe(nint eltador, out int index)     
        {
            return EltadorNativeApi.Eltador_GetEnteredKeyframe(eltador, out index);
        }
        public EltadorResult Eltador_GetEntityGroupBoundingBox(nint eltadorInstance, int groupId, EltadorAPI.EltadorCallbackEntityGroupBoundingBox callback)     
        {
            return EltadorNativeApi.Eltador_GetEntityGroupBoundingBox(eltadorInstance, groupId, callback);
        }
        public EltadorResult Eltador_GetInputDevice(nint eltador, out EltadorInputDevice inputDevice)     
        {
            return EltadorNativeApi.Eltador_GetInputDevice(eltador, out inputDevice);
        }
        public EltadorResult Eltador_RegisterScrollWheelDeltaCallback(nint eltador, EltadorAPI.EltadorCallbackMouseWheelDelta onWheelDelta, nint userData)     
        {
            return EltadorNativeApi.Eltador_RegisterScrollWheelDeltaCallback(eltador, onWheelDelta, userData);
        }
        public EltadorResult Eltador_GetKeyframeParameters(nint eltador, int index, out Keyframe keyframe)     
        {
            return EltadorNativeApi.Eltador_GetKeyframeParameters(eltador, index, out keyframe);
        }
        /// <summary>
        /// The StringBuilder is the caller's own instance, so the native text lands directly in it.
        /// Its capacity must already be set before this call.
        /// </summary>
        public EltadorResult Eltador_GetLastError(nint eltadorInstance, StringBuilder message, ulong maxLength)     
        {
            return EltadorNativeApi.Eltador_GetLastError(eltadorInstance, message, maxLength);
        }
        public EltadorResult Eltador_GetPlaceholderTransformation(nint eltadorInstance, uint placeholderId, uint instanceId, out mat4 transformation)     
        {
            return EltadorNativeApi.Eltador_GetPlaceholderTransformation(eltadorInstance, placeholderId, instanceId, out transformation);
        }
        public EltadorResult Eltador_GetRenderWindowHandle(nint eltadorInstance, out nint windowHandle)     
        {
            return EltadorNativeApi.Eltador_GetRenderWindowHandle(eltadorInstance, out windowHandle);
        }
        /// <summary>
        /// Passes the three native pointers and the count back without reading them, so
        /// interpreting that memory is left to the caller.
        /// </summary>
        public EltadorResult Eltador_GetRpcMappings(nint eltadorInstance, out uint count, out nint guids, out nint categories, out nint names)     
        {
            return EltadorNativeApi.Eltador_GetRpcMappings(eltadorInstance, out count, out guids, out categories, out names);
        }
        public EltadorResult Eltador_GetSelectionModeEnabled(nint eltadorInstance, out bool instanceId)     
        {
            return EltadorNativeApi.Eltador_GetSelectionModeEnabled(eltadorInstance, out instanceId);
        }
        public EltadorResult Eltador_GetSupportedGPUFeatureFlags(nint apiInstance, out GpuFeatureFlags gpuFeatureFlags)     
        {
            return EltadorNativeApi.Eltador_GetSupportedGPUFeatureFlags(apiInstance, out gpuFeatureFlags);
        }
        /// <summary>
        /// gpuInfo is the caller's array, so entries copied back by the [In, Out] marshaling appear
        /// in it after the call.
        /// </summary>
        public EltadorResult Eltador_QueryGPUInformation(nint apiInstance, int numGpuInformation, GpuInformation[] gpuInfo, out uint numGpusWritten, out uint selectedGpuIndex)     
        {
            return EltadorNativeApi.Eltador_QueryGPUInformation(apiInstance, numGpuInformation, gpuInfo, out numGpusWritten, out selectedGpuIndex);
        }
        public EltadorResult Eltador_QueryDlssAvailability(nint apiInstance, string deviceName, out bool isDlssAvailable)     
        {
            return EltadorNativeApi.Eltador_QueryDlssAvailability(apiInstance, deviceName, out isDlssAvailable);
        }
        /// <summary>
        /// Receives the caller's StringBuilder unchanged. The UTF-8 conversion comes only from the
        /// custom marshaler attribute on the extern's parameter.
        /// </summary>
        public EltadorResult Eltador_GetLogDirectory(nint apiInstance,StringBuilder path, ulong maxLength)     
        {
            return EltadorNativeApi.Eltador_GetLogDirectory(apiInstance, path, maxLength);
        }
        public EltadorResult Eltador_GetVersion(nint apiInstance, StringBuilder version, ulong maxLength)     
        {
            return EltadorNativeApi.Eltador_GetVersion(apiInstance, version, maxLength);
        }
        public EltadorResult Eltador_GetVersionWithBuild(nint apiInstance, StringBuilder version, ulong maxLength)     
        {
            return EltadorNativeApi.Eltador_GetVersionWithBuild(apiInstance, version, maxLength);
        }
        public EltadorResult Eltador_GetVideoEditorState(nint eltador, out bool enabled)     
        {
            return EltadorNativeApi.Eltador_GetVideoEditorState(eltador, out enabled);
        }
        /// <summary>
        /// The byte array produced by the extern's marshaling is returned as is. Its length and
        /// bytesCount come from the same native count.
        /// </summary>
        public EltadorResult Eltador_GetVideopath(nint eltador, out byte[] serializedVideopath, out int bytesCount)     
        {
            return EltadorNativeApi.Eltador_GetVideopath(eltador, out serializedVideopath, out bytesCount);
        }
        public EltadorResult Eltador_GetVideoPathKeyframeCount(nint eltador, out uint keyframeCount)     
        {
            return EltadorNativeApi.Eltador_GetVideoPathKeyframeCount(eltador, out keyframeCount);
        }
        public EltadorResult Eltador_GetVideoPathParameters(nint eltador, out VideoPathParams parameters)     
        {
            return EltadorNativeApi.Eltador_GetVideoPathParameters(eltador, out parameters);
        }
        /// <summary>
        /// Passes the char on unchanged. The ANSI narrowing described on the extern happens inside
        /// the call.
        /// </summary>
        public EltadorResult Eltador_HandleCharacter(nint eltadorInstance, char character)     
        {
            return EltadorNativeApi.Eltador_HandleCharacter(eltadorInstance, character);
        }
        public EltadorResult Eltador_HandleKeyDownSeparate(nint eltadorInstance, ushort key)     
        {
            return EltadorNativeApi.Eltador_HandleKeyDownSeparate(eltadorInstance, key);
        }
        public EltadorResult Eltador_HandleKeyUp(nint eltadorInstance, ushort key)     
        {
            return EltadorNativeApi.Eltador_HandleKeyUp(eltadorInstance, key);
        }
        public EltadorResult Eltador_HandleMouseClick(nint eltadorInstance, ushort button, bool leftMousePressed, bool rightMousePressed, bool middleMousePressed, float relativePosX, float relativePosY, float absolutePosX, float absolutePosY)     
        {
            return EltadorNativeApi.Eltador_HandleMouseClick(eltadorInstance, button, leftMousePressed, rightMousePressed, middleMousePressed, relativePosX, relativePosY, absolutePosX, absolutePosY);
        }
        public EltadorResult Eltador_HandleMouseDoubleclick(nint eltadorInstance, ushort button, bool leftMousePressed, bool rightMousePressed, bool middleMousePressed, float relativePosX, float relativePosY, float absolutePosX, float absolutePosY)     
        {
            return EltadorNativeApi.Eltador_HandleMouseDoubleclick(eltadorInstance, button, leftMousePressed, rightMousePressed, middleMousePressed, relativePosX, relativePosY, absolutePosX, absolutePosY);
        }
        public EltadorResult Eltador_HandleMouseDown(nint eltadorInstance, ushort button, bool leftMousePressed, bool rightMousePressed, bool middleMousePressed, float relativePosX, float relativePosY, float absolutePosX, float absolutePosY)     
        {
            return EltadorNativeApi.Eltador_HandleMouseDown(eltadorInstance, button, leftMousePressed, rightMousePressed, middleMousePressed, relativePosX, relativePosY, absolutePosX, absolutePosY);
        }
        public EltadorResult Eltador_HandleMouseRelease(nint eltadorInstance, ushort button, bool leftMousePressed, bool rightMousePressed, bool middleMousePressed, float relativePosX, float relativePosY, float absolutePosX, float absolutePosY)     
        {
            return EltadorNativeApi.Eltador_HandleMouseRelease(eltadorInstance, button, leftMousePressed, rightMousePressed, middleMousePressed, relativePosX, relativePosY, absolutePosX, absolutePosY);
        }
        public EltadorResult Eltador_HideGroupRotationMarker(nint eltadorInstance)     
        {
            return EltadorNativeApi.Eltador_HideGroupRotationMarker(eltadorInstance);
        }
        /// <summary>
        /// The API handle written by native code goes straight into the caller's out variable, and
        /// nothing here records it.
        /// </summary>
        public EltadorResult Eltador_InitializeApi(string logFileOrDirectory, out nint apiInstance)     
        {
            return EltadorNativeApi.Eltador_InitializeApi(logFileOrDirectory, out apiInstance);
        }
        /// <summary>
        /// Unlike the extern, onClose has no default here, so interface callers must pass it
        /// explicitly, even as null.
        /// </summary>
        public EltadorResult Eltador_Initialize_Headless(nint apiInstance, string basePath, string basePathWriteable, out nint eltadorInstance, EltadorAPI.EltadorCallbackOnCloseExt onClose, EltadorAPI.EltadorCallbackProcRendererErrorExt onRendererError = null, nint userData = default, string[] preInitCommands = null, int numOfPreInitCommands = 0)     
        {
            return EltadorNativeApi.Eltador_Initialize_Headless(apiInstance, basePath, basePathWriteable, out eltadorInstance, onClose, onRendererError, userData, preInitCommands, numOfPreInitCommands);
        }
        public EltadorResult Eltador_LeaveDragAreaSelectionMode(nint eltadorInstance)     
        {
            return EltadorNativeApi.Eltador_LeaveDragAreaSelectionMode(eltadorInstance);
        }
        public EltadorResult Eltador_LeaveGroupTranslationMode(nint eltadorInstance)     
        {
            return EltadorNativeApi.Eltador_LeaveGroupTranslationMode(eltadorInstance);
        }
        public EltadorResult Eltador_LeaveKeyframe(nint eltador)     
        {
            return EltadorNativeApi.Eltador_LeaveKeyframe(eltador);
        }
        public EltadorResult Eltador_LeaveMultiAssetPlacementMode(nint eltadorInstance)     
        {
            return EltadorNativeApi.Eltador_LeaveMultiAssetPlacementMode(eltadorInstance);
        }
        public EltadorResult Eltador_LeavePlaceholderEditMode(nint eltadorInstance)     
        {
            return EltadorNativeApi.Eltador_LeavePlaceholderEditMode(eltadorInstance);
        }
        public EltadorResult Eltador_LeaveSceneInteractionMode(nint eltadorInstance)     
        {
            return EltadorNativeApi.Eltador_LeaveSceneInteractionMode(eltadorInstance);
        }
        public EltadorResult Eltador_LeaveSingleAssetPlacementMode(nint eltadorInstance)     
        {
            return EltadorNativeApi.Eltador_LeaveSingleAssetPlacementMode(eltadorInstance);
        }
        /// <summary>
        /// queryHandle is passed by ref from the caller's variable all the way to native code, so a
        /// handle written natively appears in that variable.
        /// </summary>
        public EltadorResult Eltador_QueryIntersectionsOfGroup(nint eltadorInstance, int groupId, ref int queryHandle, EltadorAPI.EltadorCallbackGroupIntersectionsComputed callback)     
        {
            return EltadorNativeApi.Eltador_QueryIntersectionsOfGroup(eltadorInstance, groupId, ref queryHandle, callback);
        }
        /// <summary>
        /// Like every registration forward in this class, this one passes the delegate on without
        /// storing it, so the wrapper does nothing to keep it alive.
        /// </summary>
        public EltadorResult Eltador_RegisterAnnotationSelectionChangedCallback(nint eltadorInstance, EltadorAPI.EltadorCallbackAnnotationSelectionStatusChanged onAnnotationSelectionStatusChanged)     
        {
            return EltadorNativeApi.Eltador_RegisterAnnotationSelectionChangedCallback(eltadorInstance, onAnnotationSelectionStatusChanged);
        }
        public EltadorResult Eltador_RegisterCameraParamsChanged(nint eltador, EltadorAPI.EltadorCallbackCameraParamsChanged onCameraParamsChanged)     
        {
            return EltadorNativeApi.Eltador_RegisterCameraParamsChanged(eltador, onCameraParamsChanged);
        }
        public EltadorResult Eltador_RegisterContextMenuOpenCallback(nint eltadorInstance, EltadorAPI.EltadorCallbackContextMenuOpen onContextMenuOpen)     
        {
            return EltadorNativeApi.Eltador_RegisterContextMenuOpenCallback(eltadorInstance, onContextMenuOpen);
        }
        public EltadorResult Eltador_RegisterEntitySelectionStatusChangeCallback(nint eltadorInstance, EltadorAPI.EltadorCallbackEntitySelectionStatusChanged onEntitySelectionStatusChanged)     
        {
            return EltadorNativeApi.Eltador_RegisterEntitySelectionStatusChangeCallback(eltadorInstance, onEntitySelectionStatusChanged);
        }
        public EltadorResult Eltador_RegisterInputDeviceChangeCallback(nint eltador, EltadorAPI.EltadorCallbackInputDeviceChange onInputeDeviceChanged)     
        {
            return EltadorNativeApi.Eltador_RegisterInputDeviceChangeCallback(eltador, onInputeDeviceChanged);
        }
        public EltadorResult Eltador_RegisterKeyDownCallback(nint eltador, KeyScancode key, EltadorAPI.EltadorCallbackKeyStateChange onKeyStateChanged)     
        {
            return EltadorNativeApi.Eltador_RegisterKeyDownCallback(eltador, key, onKeyStateChanged);
        }
        public EltadorResult Eltador_RegisterKeyUpCallback(nint eltador, KeyScancode key, EltadorAPI.EltadorCallbackKeyStateChange onKeyStateChanged)     
        {
            return EltadorNativeApi.Eltador_RegisterKeyUpCallback(eltador, key, onKeyStateChanged);
        }
        public EltadorResult Eltador_RegisterMovementModeChanged(nint eltador, EltadorAPI.EltadorCallbackMovementModeChanged onMovementModeChanged)     
        {
            return EltadorNativeApi.Eltador_RegisterMovementModeChanged(eltador, onMovementModeChanged);
        }
        public EltadorResult Eltador_RegisterOnHmdUsageChanged(nint eltadorInstance, EltadorAPI.EltadorCallbackProcHmdUsage onHmdUsageChanged)     
        {
            return EltadorNativeApi.Eltador_RegisterOnHmdUsageChanged(eltadorInstance, onHmdUsageChanged);
        }
        public EltadorResult Eltador_RegisterOnRayTracedSunShadowsStatusChange(nint eltadorInstance, EltadorAPI.EltadorCallbackRayTracedLightingStatusChange onRayTracedLightingStatusChange)     
        {
            return EltadorNativeApi.Eltador_RegisterOnRayTracedSunShadowsStatusChange(eltadorInstance, onRayTracedLightingStatusChange);
        }
        public EltadorResult Eltador_RegisterOnRayTracedArtificialLightsStatusChange(nint eltadorInstance, EltadorAPI.EltadorCallbackRayTracedLightingStatusChange onRayTracedLightingStatusChange)     
        {
            return EltadorNativeApi.Eltador_RegisterOnRayTracedArtificialLightsStatusChange(eltadorInstance, onRayTracedLightingStatusChange);
        }
        public EltadorResult Eltador_RegisterOnKeyframeCreatedInteractivelyCallback(nint eltador, EltadorAPI.EltadorCallbackKeyframeCreatedInteractively onEntered)     
        {
            return EltadorNativeApi.Eltador_RegisterOnKeyframeCreatedInteractivelyCallback(eltador, onEntered);
        }
        public EltadorResult Eltador_RegisterOnKeyframeEnteredInteractivelyCallback(nint eltador, EltadorAPI.EltadorCallbackKeyframeEnteredInteractively onEntered)     
        {
            return EltadorNativeApi.Eltador_RegisterOnKeyframeEnteredInteractivelyCallback(eltador, onEntered);
        }
        public EltadorResult Eltador_RemoveAllAnnotations(nint eltadorInstance)     
        {
            return EltadorNativeApi.Eltador_RemoveAllAnnotations(eltadorInstance);
        }
        public EltadorResult Eltador_RemoveAllMaterials(nint eltadorInstance)     
        {
            return EltadorNativeApi.Eltador_RemoveAllMaterials(eltadorInstance);
        }
        public EltadorResult Eltador_RemoveAllPlaceholders(nint eltadorInstance)     
        {
            return EltadorNativeApi.Eltador_RemoveAllPlaceholders(eltadorInstance);
        }
        public EltadorResult Eltador_RemoveAllSectionPlanes(nint eltadorInstance)     
        {
            return EltadorNativeApi.Eltador_RemoveAllSectionPlanes(eltadorInstance);
        }
        public EltadorResult Eltador_RemoveAllSoundSources(nint eltadorInstance)     
        {
            return EltadorNativeApi.Eltador_RemoveAllSoundSources(eltadorInstance);
        }
        public EltadorResult Eltador_RemoveAllViews(nint eltador)     
        {
            return EltadorNativeApi.Eltador_RemoveAllViews(eltador);
        }
        public EltadorResult Eltador_RemoveAnnotation(nint eltadorInstance, int annotationId)     
        {
            return EltadorNativeApi.Eltador_RemoveAnnotation(eltadorInstance, annotationId);
        }
        public EltadorResult Eltador_RemoveEntityGroup(nint eltadorInstance, int groupId)     
        {
            return EltadorNativeApi.Eltador_RemoveEntityGroup(eltadorInstance, groupId);
        }
        public EltadorResult Eltador_RemoveLight(nint eltadorInstance, uint uniqueId)     
        {
            return EltadorNativeApi.Eltador_RemoveLight(eltadorInstance, uniqueId);
        }
        public EltadorResult Eltador_ShowLights(nint eltadorInstance, uint numLights, uint[] lightIds, bool forceComplexIcon, bool enableClustering)     
        {
            return EltadorNativeApi.Eltador_ShowLights(eltadorInstance, numLights, lightIds, forceComplexIcon, enableClustering);
        }
        public EltadorResult Eltador_HideLights(nint eltadorInstance, uint numLights, uint[] lightIds)     
        {
            return EltadorNativeApi.Eltador_HideLights(eltadorInstance, numLights, lightIds);
        }
        public EltadorResult Eltador_RemoveMaterial(nint eltadorInstance, uint uniqueId)     
        {
            return EltadorNativeApi.Eltador_RemoveMaterial(eltadorInstance, uniqueId);
        }
        public EltadorResult Eltador_RemoveModel(nint eltadorInstance, uint modelDataId)     
        {
            return EltadorNativeApi.Eltador_RemoveModel(eltadorInstance, modelDataId);
        }
        /// <summary>
        /// Both pointers are forwarded raw, and the memory behind them must stay valid until this
        /// call returns.
        /// </summary>
        public EltadorResult Eltador_RemoveModelHighlights(nint eltadorInstance, uint numInstances, nint modelInstances, nint results)     
        {
            return EltadorNativeApi.Eltador_RemoveModelHighlights(eltadorInstance, numInstances, modelInstances, results);
        }
        public EltadorResult Eltador_RemoveModelInstance(nint eltadorInstance, uint modelDataId, uint instanceId)     
        {
            return EltadorNativeApi.Eltador_RemoveModelInstance(eltadorInstance, modelDataId, instanceId);
        }
        public EltadorResult Eltador_RemoveModelInstances(nint eltadorInstance, uint numInstances, ModelEntityId[] instances, EltadorResult[] results = null)     
        {
            return EltadorNativeApi.Eltador_RemoveModelInstances(eltadorInstance, numInstances, instances, results);
        }
        public EltadorResult Eltador_RemoveModelInstancesFromEntityGroup(nint eltadorInstance, int groupId, uint numInstances, ModelEntityId[] instances, EltadorResult[] results = null)     
        {
            return EltadorNativeApi.Eltador_RemoveModelInstancesFromEntityGroup(eltadorInstance, groupId, numInstances, instances, results);
        }
        public EltadorResult Eltador_RemovePlaceholderHighlights(nint eltadorInstance, uint numInstances, nint placeholderInstances, nint results)     
        {
            return EltadorNativeApi.Eltador_RemovePlaceholderHighlights(eltadorInstance, numInstances, placeholderInstances, results);
        }
        public EltadorResult Eltador_RemovePlaceholderInstances(nint eltadorInstance, uint numInstances, ModelEntityId[] instances, EltadorResult[] results = null)     
        {
            return EltadorNativeApi.Eltador_RemovePlaceholderInstances(eltadorInstance, numInstances, instances, results);
        }
        public EltadorResult Eltador_RemovePlaceholderInstancesFromEntityGroup(nint eltadorInstance, int groupId, uint numInstances, ModelEntityId[] instances, EltadorResult[] results = null)     
        {
            return EltadorNativeApi.Eltador_RemovePlaceholderInstancesFromEntityGroup(eltadorInstance, groupId, numInstances, instances, results);
        }
        public EltadorResult Eltador_RemovePlaceholderModel(nint eltadorInstance, uint placeholderId)     
        {
            return EltadorNativeApi.Eltador_RemovePlaceholderModel(eltadorInstance, placeholderId);
        }
        public EltadorResult Eltador_RemoveSoundSource(nint eltadorInstance, int id)     
        {
            return EltadorNativeApi.Eltador_RemoveSoundSource(eltadorInstance, id);
        }
        public EltadorResult Eltador_RemoveView(nint eltador, int id)     
        {
            return EltadorNativeApi.Eltador_RemoveView(eltador, id);
        }
        public EltadorResult Eltador_RequestFootprintPaths(nint eltadorInstance, EltadorAPI.EltadorCallbackFootprintPaths callback, nint customData = default)     
        {
            return EltadorNativeApi.Eltador_RequestFootprintPaths(eltadorInstance, callback, customData);
        }
        public EltadorResult Eltador_SetAssetAreaSelectionMethod(nint eltadorInstance, MultiAssetPlacementAreaSelectionMethod selectionMethod)     
        {
            return EltadorNativeApi.Eltador_SetAssetAreaSelectionMethod(eltadorInstance, selectionMethod);
        }
        public EltadorResult Eltador_SetCamera(nint eltador, in EltadorAPI.CameraParams cameraParams, CameraTransitionFlags transitionFlags, EltadorAPI.EltadorCallbackCameraTransitionEnded onCameraTransitionEnded)     
        {
            return EltadorNativeApi.Eltador_SetCamera(eltador, in cameraParams, transitionFlags, onCameraTransitionEnded);
        }
        /// <summary>
        /// The vec4 array is forwarded as a reference. numPlanes is not checked against its length
        /// here.
        /// </summary>
        public EltadorResult Eltador_SetSectionPlanes(nint eltadorInstance, int numPlanes, vec4[] planeData)
        {
            return EltadorNativeApi.Eltador_SetSectionPlanes(eltadorInstance, numPlanes, planeData);
        }
        public EltadorResult Eltador_SetConsoleEnabled(nint eltador, bool enableConsole)     
        {
            return EltadorNativeApi.Eltador_SetConsoleEnabled(eltador, enableConsole);
        }
        public EltadorResult Eltador_SetDate(nint eltadorInstance, int day, int month, int year, float hour)     
        {
            return EltadorNativeApi.Eltador_SetDate(eltadorInstance, day, month, year, hour);
        }
        public EltadorResult Eltador_SetDateParamsChangedCallback(nint eltadorInstance, EltadorAPI.EltadorCallbackDateParamsChange callback)     
        {
            return EltadorNativeApi.Eltador_SetDateParamsChangedCallback(eltadorInstance, callback);
        }
        public EltadorResult Eltador_SetFullDate(nint eltadorInstance, in EltadorAPI.TimeData timeData)     
        {
            return EltadorNativeApi.Eltador_SetFullDate(eltadorInstance, in timeData);
        }
        public EltadorResult Eltador_SetGroupTranslationCallback(nint eltadorInstance, EltadorAPI.EltadorCallbackGroupTranslationUpdate callback)     
        {
            return EltadorNativeApi.Eltador_SetGroupTranslationCallback(eltadorInstance, callback);
        }
        public EltadorResult Eltador_SetGroupTranslationDirection(nint eltadorInstance, GroupTranslationDirection direction)     
        {
            return EltadorNativeApi.Eltador_SetGroupTranslationDirection(eltadorInstance, direction);
        }
        public EltadorResult Eltador_SetMinimalPlaceholderScale(nint eltadorInstance, float minimalScale)     
        {
            return EltadorNativeApi.Eltador_SetMinimalPlaceholderScale(eltadorInstance, minimalScale);
        }
        /// <summary>
        /// All three raw pointers pass through unchanged, so allocating, pinning and freeing them
        /// is the caller's job.
        /// </summary>
        public EltadorResult Eltador_SetEntityHighlights(nint eltadorInstance, SceneEntityType entityType, uint numInstances, nint entityInstances, EntityVisualEffects visualEffectType, nint highlightParams, nint results)     
        {
            return EltadorNativeApi.Eltador_SetEntityHighlights(eltadorInstance, entityType, numInstances, entityInstances, visualEffectType, highlightParams, results);
        }
        public EltadorResult Eltador_RemoveEntityHighlights(nint eltadorInstance, SceneEntityType entityType, uint numInstances, nint entityInstances, nint results)     
        {
            return EltadorNativeApi.Eltador_RemoveEntityHighlights(eltadorInstance, entityType, numInstances, entityInstances, results);
        }
        public EltadorResult Eltador_SetModelHighlights(nint eltadorInstance, uint numInstances, nint modelInstances, EntityVisualEffects visualEffectType, nint highlightParams, nint results)     
        {
            return EltadorNativeApi.Eltador_SetModelHighlights(eltadorInstance, numInstances, modelInstances, visualEffectType, highlightParams, results);
        }
        public EltadorResult Eltador_SetNorthAngleOffset(nint eltadorInstance, float angleOffset)     
        {
            return EltadorNativeApi.Eltador_SetNorthAngleOffset(eltadorInstance, angleOffset);
        }
        public EltadorResult Eltador_SetOnAreaSelectionChangedCallback(nint eltadorInstance, EltadorAPI.EltadorCallbackAreaSelectionChanged callback)     
        {
            return EltadorNativeApi.Eltador_SetOnAreaSelectionChangedCallback(eltadorInstance, callback);
        }
        public EltadorResult Eltador_SetOnAreaSelectionStateChangedCallback(nint eltadorInstance, EltadorAPI.EltadorCallbackAreaSelectionStateChanged callback)     
        {
            return EltadorNativeApi.Eltador_SetOnAreaSelectionStateChangedCallback(eltadorInstance, callback);
        }
        public EltadorResult Eltador_SetOnDragSelectionUpdateCallback(nint eltadorInstance, SceneEntityType entityType, int groupId, uint eventMask, EltadorAPI.EltadorCallbackOnUpdateDragAreaSelection onDragSelectionUpdated = null)     
        {
            return EltadorNativeApi.Eltador_SetOnDragSelectionUpdateCallback(eltadorInstance, entityType, groupId, eventMask, onDragSelectionUpdated);
        }
        public EltadorResult Eltador_SetInvalidSurfaceClickCallback(nint eltadorInstance, EltadorAPI.EltadorCallbackAssetPlacementInvalidSurfaceClick callback)     
        {
            return EltadorNativeApi.Eltador_SetInvalidSurfaceClickCallback(eltadorInstance, callback);
        }
        public EltadorResult Eltador_SetMouseMoveAfterInvalidSurfaceClickCallback(nint eltadorInstance, EltadorAPI.EltadorCallbackAssetPlacementMouseMoveAfterInvalidSurfaceClick callback)     
        {
            return EltadorNativeApi.Eltador_SetMouseMoveAfterInvalidSurfaceClickCallback(eltadorInstance, callback);
        }
        /// <summary>
        /// entityInstanceIds is forwarded as is, and entityCount alone tells native code how many
        /// entries to read.
        /// </summary>
        public EltadorResult Eltador_GetCameraFocusedOnEntities(nint eltadorInstance, CameraChangeMode allowedCameraChanges, uint entityCount, EntityTypeInstanceId[] entityInstanceIds, out EltadorAPI.CameraParams cameraParams)     
        {
            return EltadorNativeApi.Eltador_GetCameraFocusedOnEntities(eltadorInstance, allowedCameraChanges, entityCount, entityInstanceIds, out cameraParams);
        }
        public EltadorResult Eltador_SetBrushRadius(nint eltadorInstance, float radius)     
        {
            return EltadorNativeApi.Eltador_SetBrushRadius(eltadorInstance, radius);
        }
        public EltadorResult Eltador_SetBrushModeSwitchCallback(nint eltadorInstance, EltadorAPI.EltadorCallbackBrushModeSwitch callback)     
        {
            return EltadorNativeApi.Eltador_SetBrushModeSwitchCallback(eltadorInstance, callback);
        }
        public EltadorResult Eltador_SetOnEntityInteractionCallback(nint eltadorInstance, SceneEntityType entityType, int groupId, uint eventMask, EltadorAPI.EltadorCallbackMouseEntityInteractionEvent onMouseOver)     
        {
            return EltadorNativeApi.Eltador_SetOnEntityInteractionCallback(eltadorInstance, entityType, groupId, eventMask, onMouseOver);
        }
        public EltadorResult Eltador_SetOnEntityInteractionCallbackExtended(nint eltadorInstance, SceneEntityType entityType, int groupId, uint eventMask, bool ignoreOtherEnitites, EltadorAPI.EltadorCallbackMouseEntityInteractionEvent onMouseOver)     
        {
            return EltadorNativeApi.Eltador_SetOnEntityInteractionCallbackExtended(eltadorInstance, entityType, groupId, eventMask, ignoreOtherEnitites, onMouseOver);
        }
        public EltadorResult Eltador_SetOnPlaceholderPlacedCallback(nint eltadorInstance, EltadorAPI.EltadorCallbackPlaceholderPlaced callback)     
        {
            return EltadorNativeApi.Eltador_SetOnPlaceholderPlacedCallback(eltadorInstance, callback);
        }
        public EltadorResult Eltador_SetPlaceholderVisibility(nint eltadorInstance, bool isVisible)
        {
            return EltadorNativeApi.Eltador_SetPlaceholderVisibility(eltadorInstance, isVisible);
        }
        public EltadorResult Eltador_SetOnPlaceholderTransformationStatusChangedCallback(nint eltadorInstance, EltadorAPI.EltadorCallbackPlaceholderTransformationStatusChanged callback)     
        {
            return EltadorNativeApi.Eltador_SetOnPlaceholderTransformationStatusChangedCallback(eltadorInstance, callback);
        }
        public EltadorResult Eltador_SetOnPlaceholderTransformedCallback(nint eltadorInstance, EltadorAPI.EltadorCallbackPlaceholderTransformed callback)     
        {
            return EltadorNativeApi.Eltador_SetOnPlaceholderTransformedCallback(eltadorInstance, callback);
        }
        public EltadorResult Eltador_SetOptionalLogSink(nint apiInstance, string logFilePath)     
        {
            return EltadorNativeApi.Eltador_SetOptionalLogSink(apiInstance, logFilePath);
        }
        public EltadorResult Eltador_SetPlaceholderHighlights(nint eltadorInstance, uint numInstances, nint placeholderInstances, EntityVisualEffects visualEffectType, nint highlightParams, nint results)     
        {
            return EltadorNativeApi.Eltador_SetPlaceholderHighlights(eltadorInstance, numInstances, placeholderInstances, visualEffectType, highlightParams, results);
        }
        public EltadorResult Eltador_SetPlaceholderRotationSnapping(nint eltadorInstance, float snappingAngle)     
        {
            return EltadorNativeApi.Eltador_SetPlaceholderRotationSnapping(eltadorInstance, snappingAngle);
        }
        public EltadorResult Eltador_SetRectangleSelectionWidth(nint eltadorInstance, float width)     
        {
            return EltadorNativeApi.Eltador_SetRectangleSelectionWidth(eltadorInstance, width);
        }
        public EltadorResult Eltador_SetSelectionModeEnabled(nint eltadorInstance, bool instanceId)     
        {
            return EltadorNativeApi.Eltador_SetSelectionModeEnabled(eltadorInstance, instanceId);
        }
        public EltadorResult Eltador_SetTimeZone(nint eltadorInstance, float diffHoursToGmt)     
        {
            return EltadorNativeApi.Eltador_SetTimeZone(eltadorInstance, diffHoursToGmt);
        }
        public EltadorResult Eltador_SetVideoEditorState(nint eltador, bool enabled)     
        {
            return EltadorNativeApi.Eltador_SetVideoEditorState(eltador, enabled);
        }
        /// <summary>
        /// Takes the same byte-array-plus-count pair that Eltador_GetVideopath returns, so a path
        /// read there can be passed back here as is.
        /// </summary>
        public EltadorResult Eltador_SetVideopath(nint eltador, byte[] serializedVideopath, int bytesCount)     
        {
            return EltadorNativeApi.Eltador_SetVideopath(eltador, serializedVideopath, bytesCount);
        }
        public EltadorResult Eltador_SetVideoPathParameters(nint eltador, in VideoPathParams parameters)     
        {
            return EltadorNativeApi.Eltador_SetVideoPathParameters(eltador, in parameters);
        }
        public EltadorResult Eltador_ShowGroupRotationMarker(nint eltadorInstance, vec3 rotationPivot)     
        {
            return EltadorNativeApi.Eltador_ShowGroupRotationMarker(eltadorInstance, rotationPivot);
        }
        /// <summary>
        /// The capture starters forward both delegates as received and keep no reference to them,
        /// so keeping the delegates reachable remains the original caller's job.
        /// </summary>
        public EltadorResult Eltador_StartBatchScreenshotCapturing(nint eltador, string filePattern, EltadorAPI.EltadorCallbackProc onFinished, EltadorAPI.EltadorCallbackProcProgress onUpdate = null, bool waitForCmdExecution = true)     
        {
            return EltadorNativeApi.Eltador_StartBatchScreenshotCapturing(eltador, filePattern, onFinished, onUpdate, waitForCmdExecution);
        }
        public EltadorResult Eltador_StartCreateStandalone(nint eltadorInstance, string dir, string standaloneName, StandaloneMode mode, EltadorAPI.CallbackProcExt onFinish)     
        {
            return EltadorNativeApi.Eltador_StartCreateStandalone(eltadorInstance, dir, standaloneName, mode, onFinish);
        }
        public EltadorResult Eltador_StartPanoramaCapturing(nint eltador, string fileName, EltadorAPI.EltadorCallbackProc onFinished, EltadorAPI.EltadorCallbackProcProgress onUpdate = null, bool waitForCmdExecution = true)     
        {
            return EltadorNativeApi.Eltador_StartPanoramaCapturing(eltador, fileName, onFinished, onUpdate, waitForCmdExecution);
        }
        public EltadorResult Eltador_StartScreenshotCapturing(nint eltador, string fileName, EltadorAPI.EltadorCallbackProc onFinished, EltadorAPI.EltadorCallbackProcProgress onUpdate = null, bool waitForCmdExecution = true)     
        {
            return EltadorNativeApi.Eltador_StartScreenshotCapturing(eltador, fileName, onFinished, onUpdate, waitForCmdExecution);
        }
        public EltadorResult Eltador_StartVideoCapturing(nint eltador, string fileName, EltadorAPI.EltadorCallbackProc onFinished, EltadorAPI.EltadorCallbackProcProgress onUpdate = null, bool waitForCmdExecution = true)     
        {
            return EltadorNativeApi.Eltador_StartVideoCapturing(eltador, fileName, onFinished, onUpdate, waitForCmdExecution);
        }
        public EltadorResult Eltador_StartVideoPreview(nint eltador, int startKeyframeIndex, int endKeyframeIndex, EltadorAPI.EltadorCallbackProc onFinished)     
        {
            return EltadorNativeApi.Eltador_StartVideoPreview(eltador, startKeyframeIndex, endKeyframeIndex, onFinished);
        }
        /// <summary>
        /// eltadorInstance is passed by ref end to end, so a value written by native code during
        /// teardown reaches the caller's own variable.
        /// </summary>
        public EltadorResult Eltador_Uninitialize(ref nint eltadorInstance)     
        {
            return EltadorNativeApi.Eltador_Uninitialize(ref eltadorInstance);
        }
        /// <summary>
        /// Uses the same by-ref passing as Eltador_Uninitialize, applied to the API handle.
        /// </summary>
        public EltadorResult Eltador_UninitializeApi(ref nint apiInstance)     
        {
            return EltadorNativeApi.Eltador_UninitializeApi(ref apiInstance);
        }
        public EltadorResult Eltador_UpdateKeyframe(nint eltador, in Keyframe keyframe, int index)     
        {
            return EltadorNativeApi.Eltador_UpdateKeyframe(eltador, in keyframe, index);
        }
        public EltadorResult Eltador_UpdateSoundSource(nint eltadorInstance, EltadorAPI.SoundSourceParams_Ptr soundSource)     
        {
            return EltadorNativeApi.Eltador_UpdateSoundSource(eltadorInstance, soundSource);
        }
        public EltadorResult Eltador_UpdateWorld(nint eltadorInstance, EltadorAPI.EltadorCallbackProc onUpdate)     
        {
            return EltadorNativeApi.Eltador_UpdateWorld(eltadorInstance, onUpdate);
        }
        /// <summary>
        /// The result is a bool read from a 4-byte BOOL, and there is no EltadorResult to consult.
        /// </summary>
        public bool Eltador_ValidateSkyboxFile(nint apiInstance, string fileName)     
        {
            return EltadorNativeApi.Eltador_ValidateSkyboxFile(apiInstance, fileName);
        }
        public EltadorResult Eltador_WaitForLoopModeIdle(nint eltador)     
        {
            return EltadorNativeApi.Eltador_WaitForLoopModeIdle(eltador);
        }
        public EltadorResult Eltador_WaitForNumFramesRendered(nint eltador, ulong numFrames)     
        {
            return EltadorNativeApi.Eltador_WaitForNumFramesRendered(eltador, numFrames);
        }
        public EltadorResult Eltador_GetIsHeadlessModeEnabled(nint eltador, out bool isEnabled)     
        {
            return EltadorNativeApi.Eltador_GetIsHeadlessModeEnabled(eltador, out isEnabled);
        }
        /// <summary>
        /// NativeMemory is passed by value, so native code receives a copy of the struct's fields.
        /// Any pointers inside it still refer to the same memory.
        /// </summary>
        public EltadorResult Eltador_StartHostMemoryScreenshotCapturing(nint eltadorInstance, LayeredHostMemory.NativeMemory outputLayeredHostMemory, EltadorAPI.EltadorCallbackProc onFinished)     
        {
            return EltadorNativeApi.Eltador_StartHostMemoryScreenshotCapturing(eltadorInstance, outputLayeredHostMemory, onFinished);
        }
        public EltadorResult Eltador_RetrieveGpuMemoryAvailable(nint apiInstance, out ulong availableMemory)     
        {
            return EltadorNativeApi.Eltador_RetrieveGpuMemoryAvailable(apiInstance, out availableMemory);
        }
        /// <summary>
        /// The extern marshals its return value from a native char pointer: it reads the text as
        /// ANSI, builds a managed string, and then frees the native pointer with CoTaskMemFree. The
        /// native side must therefore allocate the string with a compatible allocator.
        /// </summary>
        public string Eltador_GetClientProfileString(nint apiInstance)     
        {
            return EltadorNativeApi.Eltador_GetClientProfileString(apiInstance);
        }
        /// <summary>
        /// config arrives by value and is passed to the extern by readonly reference, so the native
        /// side reads this method's local copy.
        /// </summary>
        public EltadorResult Eltador_StartStreaming(nint eltadorInstance, EltadorStreamingConfig config, EltadorAPI.EltadorStreamingCallbackProc callback, nint userData, out EltadorStreamingHandle handle)     
        {
            return EltadorNativeApi.Eltador_StartStreaming(eltadorInstance, in config, callback, userData, out handle);
        }
        public EltadorResult Eltador_GetStreamInformation(nint eltadorInstance, EltadorStreamingHandle handle, out EltadorStreamInformation info)     
        {
            return EltadorNativeApi.Eltador_GetStreamInformation(eltadorInstance, handle, out info);
        }
        /// <summary>
        /// The handle struct is copied into the call, so the caller's copy still holds the same
        /// value after the stream stops.
        /// </summary>
        public EltadorResult Eltador_StopStreaming(nint eltadorInstance, EltadorStreamingHandle handle)     
        {
            return EltadorNativeApi.Eltador_StopStreaming(eltadorInstance, handle);
        }
        /// <summary>
        /// Same as Eltador_StartStreaming: the local copy of config is passed by readonly
        /// reference.
        /// </summary>
        public EltadorResult Eltador_GetSingleFrame(nint eltadorInstance, EltadorSingleFrameConfig config, EltadorAPI.EltadorStreamingCallbackProc callback, nint userData)     
        {
            return EltadorNativeApi.Eltador_GetSingleFrame(eltadorInstance, in config, callback, userData);
        }
        public EltadorResult Eltador_ShowUpdateIndicator(nint eltadorInstance, bool showUpdateIndicator)     
        {
            return EltadorNativeApi.Eltador_ShowUpdateIndicator(eltadorInstance, showUpdateIndicator);
        }
        public EltadorResult Eltador_RegisterBoundingBoxCallback(nint eltadorInstance, BoundingBoxFlags eventMask, EltadorAPI.BoundingBoxCallbackProc boundingBoxCallback, nint userData)     
        {
            return EltadorNativeApi.Eltador_RegisterBoundingBoxCallback(eltadorInstance, eventMask, boundingBoxCallback, userData);
        }
        public EltadorResult Eltador_SetRendererProcessingStateCallback(nint eltadorInstance, EltadorAPI.EltadorCallbackRendererProcessingStatus callback)     
        {
            return EltadorNativeApi.Eltador_SetRendererProcessingStateCallback(eltadorInstance, callback);
        }
        public EltadorResult Eltador_UnregisterRendererProcessingStateCallback(nint eltadorInstance)     
        {
            return EltadorNativeApi.Eltador_UnregisterRendererProcessingStateCallback(eltadorInstance);
        }
    }
}
