using GlmSharp;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Eltador.RendererApi;

public interface IEltadorCaptureApi
{
    EltadorResult StartCreateStandalone(string dir, string standaloneName, StandaloneMode mode, EltadorAPI.CallbackProcExt onFinish = null);
    /// <summary>
    /// An endKeyframeIndex of -1 is the default, used when no end keyframe index is given.
    /// </summary>
    EltadorResult StartVideoPreview(int startKeyframeIndex = 0, int endKeyframeIndex = -1, EltadorAPI.EltadorCallbackProc onFinished = null);
    EltadorResult StartVideoCapturing(string fileName, EltadorAPI.EltadorCallbackProc onFinished = null);
    /// <summary>
    /// This overload has no defaults, so callers wanting progress updates must pass onFinished
    /// explicitly; the returned subscription context is IDisposable.
    /// </summary>
    EltadorResult StartVideoCapturing(string fileName, EltadorAPI.EltadorCallbackProc onFinished, EltadorAPI.EltadorCallbackProcProgress onUpdate, out IDisposable subscriptionContext);
    EltadorResult StartScreenshotCapturing(string fileName, EltadorAPI.EltadorCallbackProc onFinished = null);
    EltadorResult StartScreenshotCapturing(string fileName, EltadorAPI.EltadorCallbackProc onFinished, EltadorAPI.EltadorCallbackProcProgress onUpdate, out IDisposable subscriptionContext);
    EltadorResult StartBatchScreenshotCapturing(string filePattern, EltadorAPI.EltadorCallbackProc onFinished = null);
    /// <summary>
    /// The single-callback overload names this parameter filePattern while this one names it
    /// fileName.
    /// </summary>
    EltadorResult StartBatchScreenshotCapturing(string fileName, EltadorAPI.EltadorCallbackProc onFinished, EltadorAPI.EltadorCallbackProcProgress onUpdate, out IDisposable subscriptionContext);
    EltadorResult ShowCaptureSafeFrame(bool showSafeFrame);
    /// <summary>
    /// Takes only a stereo flag; the capture itself is started separately with
    /// StartPanoramaCapturing.
    /// </summary>
    EltadorResult ConfigurePanorama(bool isStereo);
    EltadorResult StartPanoramaCapturing(string fileName, EltadorAPI.EltadorCallbackProc onFinished = null);
    EltadorResult StartPanoramaCapturing(string fileName, EltadorAPI.EltadorCallbackProc onFinished, EltadorAPI.EltadorCallbackProcProgress onUpdate, out IDisposable subscriptionContext);
    EltadorResult StopCapturing();
}

public interface IEltadorEntityGroupApi
{
    EltadorResult CreateEntityGroup(int groupId);
    EltadorResult RemoveEntityGroup(int groupId);

    EltadorResult AddModelInstanceToEntityGroup(int groupId, uint modelId, uint instanceId);
    /// <summary>
    /// Batch overloads return one overall result plus a result for each instance in
    /// resultsPerInstance, so callers should check both.
    /// </summary>
    EltadorResult AddModelInstancesToEntityGroup(int groupId, IEnumerable<ModelEntityId> instances, out EltadorResult[] resultsPerInstance);
    EltadorResult RemoveModelInstanceFromEntityGroup(int groupId, uint modelId, uint instanceId);
    EltadorResult RemoveModelInstancesFromEntityGroup(int groupId, IEnumerable<ModelEntityId> instances, out EltadorResult[] resultsPerInstance);

    EltadorResult AddPlaceholderInstanceToEntityGroup(int groupId, uint placeholderId, uint instanceId);
    EltadorResult AddPlaceholderInstancesToEntityGroup(int groupId, IEnumerable<ModelEntityId> instances, out EltadorResult[] resultsPerInstance);
    EltadorResult RemovePlaceholderInstanceFromEntityGroup(int groupId, uint placeholderId, uint instanceId);
    EltadorResult RemovePlaceholderInstancesFromEntityGroup(int groupId, IEnumerable<ModelEntityId> instances, out EltadorResult[] resultsPerInstance);

    /// <summary>
    /// A groupId of -1 is the default when no group is given; the box is delivered asynchronously
    /// through the returned task.
    /// </summary>
    System.Threading.Tasks.Task<BoundingBoxResult> GetEntityGroupBoundingBox(int groupId = EltadorAPI.NO_GROUP);
}

public interface IEltadorFootprintPathApi
{
    /// <summary>
    /// The request runs asynchronously and accepts a cancellation token, which defaults to none.
    /// </summary>
    System.Threading.Tasks.Task<FootprintPathDataResult> RequestFootprintPaths(System.Threading.CancellationToken cancellationToken = default);
}

public interface IEltadorHardwareApi
{
    /// <summary>
    /// Marked obsolete because GetGpuInformation returns fuller data in one call and avoids
    /// initializing Vulkan more than once.
    /// </summary>
    [Obsolete("Use GetGpuInformation() instead to receive more comprehensive information in one go, avoiding multiple Vulkan instance initializations.")]
    EltadorResult GetSupportedGPUFeatureFlags(out GpuFeatureFlags gpuFeatureFlags);
    /// <summary>
    /// primaryGpu is a separate out value alongside the gpuInformation array.
    /// </summary>
    EltadorResult GetGpuInformation(out GpuInformation[] gpuInformation, out uint primaryGpu);
}

public interface IEltadorInputApi
{
    /// <summary>
    /// Each mouse call carries the full button state alongside the position, given both as a
    /// normalised point and an absolute point.
    /// </summary>
    EltadorResult AddMouseDelta(ivec2 position, bool leftMousePressed, bool rightMousePressed, bool middleMousePressed, vec2 normalisedPoint, vec2 absolutePoint, bool eventWithinWindow);
    EltadorResult AddWheelDelta(int wheelDelta, bool leftMousePressed, bool rightMousePressed, bool middleMousePressed, vec2 normalisedPoint, vec2 absolutePoint);
    EltadorResult HandleMouseDown(MouseButton button, bool leftMousePressed, bool rightMousePressed, bool middleMousePressed, vec2 normalisedPoint, vec2 absolutePoint);
    EltadorResult HandleMouseClick(MouseButton button, bool leftMousePressed, bool rightMousePressed, bool middleMousePressed, vec2 normalisedPoint, vec2 absolutePoint);
    EltadorResult HandleMouseDoubleclick(MouseButton button, bool leftMousePressed, bool rightMousePressed, bool middleMousePressed, vec2 normalisedPoint, vec2 absolutePoint);
    EltadorResult HandleMouseRelease(MouseButton button, bool leftMousePressed, bool rightMousePressed, bool middleMousePressed, vec2 normalisedPoint, vec2 absolutePoint);

    /// <summary>
    /// Handles a <paramref name="key"/> down event in case the other involved Eltador processes do not receive it.
    /// </summary>
    /// <remarks>
    /// Key events might not reach the LogicLoop because of the following reasons:
    /// 
    /// <list type="bullet">
    /// <item><term>SDLVideoUserEvent</term>
    /// <description>
    /// Key events are not sent to the intended entity by SDL_WaitEvent because VideoUserEvents have to
    /// be sent on the same thread via SDL_PushEvent.
    /// In Eltador SDL_PushEvent is only called from the LogicLoop thread via PostUserEvent. Eltador FX 3.2.2 is the
    /// first version of Eltador that supports Embedded SideFX.
    /// </description>
    /// </item>
    /// <item><term>EltadorLibraryManager</term>
    /// <description>
    /// FX 3.2.2 is the first version of Eltador that supports Embedded SideFX.
    /// This means that key events have to be forwared to EltadorLibraryManager which is done in this function.
    /// </description>
    /// </item>
    /// </list>
    /// </remarks>
    EltadorResult HandleKeyDown(KeyScancode key);

    /// <summary>
    /// Handles a <paramref name="key"/> up event in case the other involved Eltador processes do not receive it.
    /// </summary>
    /// <remarks>
    /// Key events might not reach the LogicLoop because of the following reasons:
    /// 
    /// <list type="bullet">
    /// <item><term>SDLVideoUserEvent</term>
    /// <description>
    /// Key events are not sent to the intended entity by SDL_WaitEvent because VideoUserEvents have to
    /// be sent on the same thread via SDL_PushEvent.
    /// In Eltador SDL_PushEvent is only called from the LogicLoop thread via PostUserEvent. Eltador FX 3.2.2 is the
    /// first version of Eltador that supports Embedded SideFX.
    /// </description>
    /// </item>
    /// <item><term>EltadorLibraryManager</term>
    /// <description>
    /// FX 3.2.2 is the first version of Eltador that supports Embedded SideFX.
    /// This means that key events have to be forwared to EltadorLibraryManager which is done in this function.
    /// </description>
    /// </item>
    /// </list>
    /// </remarks>
    EltadorResult HandleKeyUp(KeyScancode key);

    /// <summary>
    /// Character input is passed separately from the scancode-based key down and up calls.
    /// </summary>
    EltadorResult HandleCharacter(char character);
}

/// <summary>
/// Lifecycle of one renderer instance; IsRunning and IsStopped are separate properties, so both can
/// be read independently.
/// </summary>
public interface IEltadorInstance
{
    bool IsRunning { get; }
    bool IsStopped { get; }
    IStartupParameters StartupParameters { get; }

    event EventHandler EltadorStarted;
    event EventHandler EltadorStopped;
    event EventHandler EltadorStopRequested;
    event EventHandler<RendererErrorEventArgs> OnRendererError;
    event EventHandler<HmdUsageChangeEventArgs> OnHmdUsageChanged;
    event EventHandler<RayTracedSunShadowsStatusChangeEventArgs> OnRayTracedSunShadowsStatusChanged;
    event EventHandler<LibraryUsageChangeEventArgs> OnLibraryUsageChanged;

    /// <summary>
    /// Startup parameters are optional and default to null.
    /// </summary>
    bool Start(IStartupParameters startupParameters = null);
    void Stop();
    bool ShouldShowCrashWindow();

    /// <summary>
    /// The API scope returned here is the entry point for API calls after Start.
    /// </summary>
    IEltadorApiScope BeginApiScope();
}

public interface IEltadorInteractionApi
{
    EltadorResult EnterSceneInteractionMode();
    EltadorResult LeaveSceneInteractionMode();
    EltadorResult SetModelHighlight(uint modelId, uint instanceId, IVisualEffect visualEffect);
    EltadorResult RemoveModelHighlight(uint modelId, uint instanceId);
    /// <summary>
    /// Takes arrays, unlike the IEnumerable batch calls elsewhere, and reports a result for each
    /// entity.
    /// </summary>
    EltadorResult SetModelHighlights(ModelEntityId[] modelEntityIds, IVisualEffect visualEffect, out EltadorResult[] resultsPerEntity);
    EltadorResult RemoveModelHighlights(ModelEntityId[] modelEntityIds, out EltadorResult[] resultsPerEntity);

    EltadorResult SetPlaceholderHighlight(uint placeholderId, uint instanceId, IVisualEffect visualEffect);
    EltadorResult RemovePlaceholderHighlight(uint placeholderId, uint instanceId);
    EltadorResult SetPlaceholderHighlights(ModelEntityId[] placeholderModelEntityIds, IVisualEffect visualEffect, out EltadorResult[] resultsPerEntity);
    EltadorResult RemovePlaceholderHighlights(ModelEntityId[] placeholderModelEntityIds, out EltadorResult[] resultsPerEntity);

    /// <summary>
    /// Callbacks are filtered by entity type, group and eventMask; disposing the subscription
    /// context is how the callback is removed.
    /// </summary>
    EltadorResult SetOnEntityInteractionCallback(SceneEntityType entityType, int groupId, uint eventMask, EltadorAPI.EltadorCallbackMouseEntityInteractionEvent onMouseOver, out IDisposable subscriptionContext);

    EltadorResult SetOnPlaceholderPlacedCallback(EltadorAPI.EltadorCallbackPlaceholderPlaced callback, out IDisposable subscriptionContext);
    EltadorResult EnterSingleAssetPlacementMode(uint placeholderId);
    EltadorResult LeaveSingleAssetPlacementMode();

    EltadorResult ClearMultiAssetPlacementSelectionArea();
    EltadorResult EnterMultiAssetPlacementMode();
    EltadorResult LeaveMultiAssetPlacementMode();
    EltadorResult SetAssetAreaSelectionMethod(MultiAssetPlacementAreaSelectionMethod selectionMethod);
    EltadorResult SetOnAreaSelectionStateChangedCallback(EltadorAPI.EltadorCallbackAreaSelectionStateChanged callback, out IDisposable subscriptionContext);
    EltadorResult SetOnAreaSelectionChangedCallback(EltadorAPI.EltadorCallbackAreaSelectionChanged callback, out IDisposable subscriptionContext);
    EltadorResult SetRectangleSelectionWidth(float width);
    /// <summary>
    /// Runs asynchronously; density and random rotation apply to the placeholder model ids passed
    /// in.
    /// </summary>
    System.Threading.Tasks.Task<AssetDistributionResult> GenerateAssetDistributionAsync(MultiAssetPlacementDistributionType distributionType, uint[] placeholderModelIds, float density, bool applyRandomRotation);

    EltadorResult SetGroupTranslationCallback(EltadorAPI.EltadorCallbackGroupTranslationUpdate callback, out IDisposable subscriptionContext);
    EltadorResult EnterGroupTranslationMode(int groupId);
    EltadorResult LeaveGroupTranslationMode();
    EltadorResult CancelGroupTranslation();
    EltadorResult SetGroupTranslationDirection(GroupTranslationDirection direction);
    EltadorResult ShowGroupRotationMarker(vec3 rotationPivot);
    EltadorResult HideGroupRotationMarker();
    /// <summary>
    /// Compose and Decompose work as a pair between translation, rotation and scale vectors and a
    /// single mat4.
    /// </summary>
    EltadorResult ComposeTransformationMatrix(vec3 translation, vec3 rotation, vec3 scale, out mat4 transformation);
    EltadorResult DecomposeTransformationMatrix(mat4 transformation, out vec3 translation, out vec3 rotation, out vec3 scale);

    EltadorResult EnterDragAreaSelectionMode();
    EltadorResult LeaveDragAreaSelectionMode();
    EltadorResult SetOnDragSelectionUpdateCallback(SceneEntityType entityType, int groupId, uint eventMask, EltadorAPI.EltadorCallbackOnUpdateDragAreaSelection onDragSelectionUpdated, out IDisposable subscriptionContext);
}

public interface IEltadorIntersectionQueryApi
{
    /// <summary>
    /// The query runs asynchronously and accepts a cancellation token, which defaults to none.
    /// </summary>
    System.Threading.Tasks.Task<IntersectionQueryResult> QueryIntersectionsOfGroup(int groupId, System.Threading.CancellationToken cancellationToken = default);
}

public interface IEltadorKeyboardInputApi
{
    EltadorResult SubscribeToKeyDownEvent(KeyScancode key, EltadorAPI.EltadorCallbackKeyStateChange onKeyStateChange, out IDisposable subscriptionContext);
    EltadorResult SubscribeToKeyUpEvent(KeyScancode key, EltadorAPI.EltadorCallbackKeyStateChange onKeyStateChange, out IDisposable subscriptionContext);
    EltadorResult SubscribeToInputDeviceChangedEvent(EltadorAPI.EltadorCallbackInputDeviceChange onInputeDeviceChanged, out IDisposable subscriptionContext);

    /// <summary>
    /// Retrieves which <paramref name="inputDevice"/> is used/focused by Eltador.
    /// </summary>
    /// <param name="inputDevice">The kind of <see cref="EltadorInputDevice"/> that Eltador receives input from.</param>
    /// <returns>Eltador result code indicating success or failure.</returns>
    EltadorResult GetInputDevice(out EltadorInputDevice inputDevice);
}

public interface IEltadorPlaceholderApi
{
    EltadorResult CreatePlaceholderModel(uint placeholderId, Eltador.RendererApi.DataModel.PlaceholderData placeholderData);
    EltadorResult RemovePlaceholderModel(uint placeholderId);
    EltadorResult RemoveAllPlaceholders();

    EltadorResult AddPlaceholderInstance(uint placeholderId, uint instanceId, PlaceholderTransformation transformation);
    /// <summary>
    /// Instance transformations can be given either as PlaceholderTransformation or as
    /// PlaceholderInstanceParams, each with a single and a batch overload.
    /// </summary>
    EltadorResult AddPlaceholderInstances(IEnumerable<(ModelEntityId, PlaceholderTransformation)> instances, out EltadorResult[] resultsPerInstance);

    EltadorResult AddPlaceholderInstance(uint placeholderId, uint instanceId, PlaceholderInstanceParams @params);
    EltadorResult AddPlaceholderInstances(IEnumerable<(ModelEntityId, PlaceholderInstanceParams)> instances, out EltadorResult[] resultsPerInstance);

    EltadorResult RemovePlaceholderInstance(uint placeholderId, uint instanceId);
    EltadorResult RemovePlaceholderInstances(IEnumerable<ModelEntityId> instances, out EltadorResult[] resultsPerInstance);

    EltadorResult SetMinimalPlaceholderScale(float minimalScale);
    EltadorResult SetPlaceholderRotationSnapping(float snappingAngle);

    EltadorResult SetOnPlaceholderTransformationStatusChangedCallback(EltadorAPI.EltadorCallbackPlaceholderTransformationStatusChanged callback, out IDisposable subscriptionContext);
    EltadorResult SetOnPlaceholderTransformedCallback(EltadorAPI.EltadorCallbackPlaceholderTransformed callback, out IDisposable subscriptionContext);
    EltadorResult EnterPlaceholderEditMode(uint placeholderId, uint instanceId, PlaceholderEditKind editKind);
    EltadorResult LeavePlaceholderEditMode();
    EltadorResult GetPlaceholderTransformation(uint placeholderId, uint instanceId, out mat4 transformation);
    /// <summary>
    /// Takes the matrix to apply when the current transformation is cancelled.
    /// </summary>
    EltadorResult CancelCurrentPlaceholderTransformation(mat4 transformationToSet);
}

public interface IEltadorRpcApi
{
    EltadorResult GetRpcMappings(out Dictionary<string, RpcApiMapping> mappings);
}

public interface IEltadorSceneApi
{
    /// <summary>
    /// Scene parameters are passed with in, so the struct goes in by read-only reference rather
    /// than being copied.
    /// </summary>
    EltadorResult AddScene(int id, string name, in SceneParams scene);
    EltadorResult RemoveScene(int id);
    EltadorResult RemoveAllScenes();
}

public interface IEltadorSelectionApi
{
    EltadorResult GetSelectionModeEnabled(out bool enabled);
    EltadorResult SetSelectionModeEnabled(bool enabled);

    EltadorResult ActivateHoverEffect(uint modelId, uint instanceId);
    EltadorResult DeactivateHoverEffect(uint modelId, uint instanceId);
    EltadorResult DeactivateAllHoverEffects();

    EltadorResult ActivateSelectionEffect(uint modelId, uint instanceId);
    EltadorResult DeactivateSelectionEffect(uint modelId, uint instanceId);
    EltadorResult DeactivateAllSelectionEffects();

    EltadorResult RegisterEntitySelectionStatusChangeCallback(EltadorAPI.EltadorCallbackEntitySelectionStatusChanged onEntitySelectionStatusChanged, out IDisposable subscriptionContext);
    EltadorResult RegisterContextMenuOpenCallback(EltadorAPI.EltadorCallbackContextMenuOpen onContextMenuOpen, out IDisposable subscriptionContext);
}

public interface IEltadorSettingsApi
{
    /// <summary>
    /// By default the command is submitted without waiting; pass true for waitForExecution to block
    /// until it has run.
    /// </summary>
    void ExecuteConsoleCommand(string command, bool waitForExecution = false);
    void SetSettingsValue(string key, string value);
}

public interface IEltadorSunAndLocationApi
{
    EltadorResult GetDate(out EltadorAPI.TimeData date);
    EltadorResult SetDateAndTime(DateTime dateTime);
    EltadorResult SetProjectLocation(ProjectLocation location);
    EltadorResult SetExplicitSun(ProjectLocation location, ExplicitSunPosition sunPosition);
    /// <summary>
    /// TimeData is passed with in, so it goes in by read-only reference.
    /// </summary>
    EltadorResult SetFullDate(in EltadorAPI.TimeData date);
    EltadorResult SubscribeToDateParamsChanged(EltadorAPI.EltadorCallbackDateParamsChange onDateParamsChanged, out IDisposable subscriptionContext);
}

public interface IEltadorUtilitiesApi
{
    /// <summary>
    /// Detects the bumpmap kind from the Normal Map Green Channel Orientation Component from the XMP Metadata of the given file
    /// </summary>
    /// <param name="filename"></param>
    /// <returns> the bumpmap kind, defaulting to <see cref="BumpMapKind.DirectX"/></returns>
    BumpMapKind DetectBumpMapType(string filename);

    /// <summary>
    /// Detects the bumpmap kind from the Normal Map Green Channel Orientation Component from the XMP Metadata of the given byte array
    /// </summary>
    /// <param name="imageBytes"></param>
    /// <param name="mimeType"></param>
    /// <returns> the bumpmap kind, defaulting to <see cref="BumpMapKind.DirectX"/></returns>
    BumpMapKind DetectBumpMapType(byte[] imageBytes, string mimeType = null);

    /// <summary>
    /// Validates whether the given file is a valid skybox HDRI-file that can be loaded with Eltador
    /// </summary>
    /// <param name="filename"></param>
    /// <returns> true, if the file is recognized as a valid skyboxFile </returns>
    bool ValidateSkyboxFile(string filename);

    /// <summary>
    /// Extracts the parameters that Eltador/DIESEL can read from the given HDRI-file
    /// </summary>
    /// <param name="filename"></param>
    /// <param name="skyboxParams"></param>
    /// <returns> <see cref="EltadorResult.InternalError"/> if the file is corrupted, <see cref="EltadorResult.Success"/> otherwise </returns>
    EltadorResult ExtractSkyboxParameters(string filename, out EltadorAPI.SkyboxParams skyboxParams);

    /// <summary>
    /// Tries to convert the given texture data to a PNG with the following characteristics:
    /// - a and b channels swapped
    /// - g channel is flipped
    /// - metadata removed
    /// </summary>
    /// <param name="imageBytes"></param>
    /// <param name="convertedImageBytes"></param>
    /// <returns> true if the conversion was successful, false otherwise </returns>
    bool TryConvertToPng(byte[] imageBytes, out byte[] convertedImageBytes);

    /// <summary>
    /// Checks whether the specified video texture can be used by Eltador.
    /// </summary>
    /// <param name="videoTexturePath"></param>
    /// <returns>Outcome of the inspection.</returns>
    VideoCheckResult CheckVideoTextureSupport(string videoTexturePath);

    /// <summary>
    /// Takes a preview image (png only) of a video frame and saves it next to the given file.
    /// This will directly extract the first available frame from the video file, instead of relying on timestamps.
    /// </summary>
    /// <param name="videoTexturePath"></param>
    /// <param name="thumbnailPath"></param>
    /// <returns>True if the thumbnail was successfully generated and saved, false otherwise.</returns>
    bool TryGenerateVideoThumbnail(string videoTexturePath, string thumbnailPath);

    /// <summary>
    /// Returns the version directly, while IEltadorWindowApi returns it through an out parameter
    /// along with a result code.
    /// </summary>
    string GetVersion();

    string GetVersionWithBuild();

    string GetLogDirectory();
}

public interface IEltadorVideoEditorApi
{
    /// <summary>
    /// The video path is exchanged as raw bytes in both directions.
    /// </summary>
    EltadorResult GetVideopath(out byte[] videoPath);
    EltadorResult SetVideopath(byte[] videoPath);
    EltadorResult GetVideoEditorState(out bool enabled);
    EltadorResult SetVideoEditorState(bool enabled);
    EltadorResult ShowGridLines(bool showGridLines);
    EltadorResult GetVideoPathKeyframeCount(out uint keyframeCount);
    EltadorResult GetVideoPathParameters(out VideoPathParams parameters);
    EltadorResult SetVideoPathParameters(in VideoPathParams parameters);
    EltadorResult GetKeyframeAt(int index, out Keyframe keyframe);
    /// <summary>
    /// An index of -1 is the default when no position is given.
    /// </summary>
    EltadorResult CreateKeyframe(in Keyframe keyframe, int index = -1);
    EltadorResult UpdateKeyframe(in Keyframe keyframe, int index);
    EltadorResult DeleteKeyframeAt(int index);
    EltadorResult DeleteAllKeyframes();
    EltadorResult EnterKeyframeAt(int index);
    EltadorResult GetEnteredKeyframe(out int index);
    EltadorResult LeaveKeyframe();
    EltadorResult RegisterOnKeyframeEnteredInteractivelyCallback(EltadorAPI.EltadorCallbackKeyframeEnteredInteractively onEntered, out IDisposable subscriptionContext);
    EltadorResult RegisterOnKeyframeCreatedInteractivelyCallback(EltadorAPI.EltadorCallbackKeyframeCreatedInteractively onCreated, out IDisposable subscriptionContext);
}

public interface IEltadorWindowApi
{
    /// <summary>
    /// Returns the native window handle of the render window.
    /// </summary>
    EltadorResult GetRenderWindowHandle(out IntPtr hWnd);
    EltadorResult GetVersion(out string version);
    EltadorResult GetVersionWithBuild(out string version);
    EltadorResult SetConsoleEnabled(bool enableConsole);
    /// <summary>
    /// Blocks until the renderer loop is idle.
    /// </summary>
    EltadorResult WaitForLoopModeIdle();
}

public interface IEltadorWorldApi
{
    /// <summary>
    /// BeginUpdateWorld and EndUpdateWorld are a pair for grouping world changes; UpdateWorld takes
    /// an optional callback.
    /// </summary>
    EltadorResult BeginUpdateWorld();
    EltadorResult EndUpdateWorld();
    EltadorResult UpdateWorld(EltadorAPI.EltadorCallbackProc onUpdate = null);
    EltadorResult ClearWorld();

    /// <summary>
    /// Model data ids are signed ints here, while placeholder and interaction calls use uint ids.
    /// </summary>
    EltadorResult CreateModelFromGeometry(int modelDataId, in ModelGeometryParams modelGeometryParams);
    EltadorResult CreateModelFromGeometry(int modelDataId, Eltador.RendererApi.DataModel.ModelData modelData);
    /// <summary>
    /// The 2 suffix marks the overloads that take extended data.
    /// </summary>
    EltadorResult CreateModelFromGeometryExtended(int modelDataId, ExtendedModelData extendedModelData);
    EltadorResult CreateModelFromGeometryExtended(int modelDataId, in ModelGeometryParamsExtended modelGeometryParamsExtended);
    EltadorResult CreateModelFromRpcData(int modelDataId, in ModelRpcParams modelRpcParams);
    EltadorResult CreateModelFromRpcData(int modelDataId, Eltador.RendererApi.DataModel.RpcData rpcData);
    EltadorResult CreateModelFromAssetFile(int modelDataId, string filename);

    /// <summary>
    /// AddModelInstance uses int ids, but batch calls pair ModelEntityId with the instance params.
    /// </summary>
    EltadorResult AddModelInstance(int modelDataId, int modelInstanceId, in ModelInstanceParams modelInstanceParams);
    EltadorResult AddModelInstances(IEnumerable<(ModelEntityId ID, ModelInstanceParams Params)> instances, out EltadorResult[] resultsPerInstance);
    EltadorResult RemoveModelInstance(int modelDataId, int modelInstanceId);
    EltadorResult RemoveModelInstances(IEnumerable<ModelEntityId> instances, out EltadorResult[] resultsPerInstance);

    EltadorResult RemoveModel(int modelDataId);

    EltadorResult RemoveAllMaterials();
    EltadorResult AddMaterial(int uniqueId, in MaterialParameter mparams, in TextureParams texParams);
    EltadorResult RemoveMaterial(int uniqueId);

    EltadorResult AddLight(int lightEltadorId, in EltadorAPI.LightParams lightParams);
    EltadorResult RemoveLight(int lightEltadorId);

    EltadorResult RemoveAllSoundSources();
    EltadorResult AddSoundSource(EltadorAPI.SoundSourceParams soundSourceParams);
    EltadorResult UpdateSoundSource(EltadorAPI.SoundSourceParams soundSourceParams);
    EltadorResult RemoveSoundSource(int id);

    /// <summary>
    /// Waits for the Renderer to draw at least <paramref name="numFrames"/> frames.
    /// </summary>
    /// <remarks>
    /// Currently only used internally during the stand alone process.
    /// </remarks>
    /// <param name="numFrames"></param>
    EltadorResult WaitForNumFramesRendered(ulong numFrames);
}
/// <summary>
/// Extends IVisualEffect with a settable outline width.
/// </summary>
public interface IOutlineVisualEffect : IVisualEffect
{
    int OutlineWidth { get; set; }
}

public interface IRendererLogger
{
    void Log(RendererLogLevel level, string text);
    /// <summary>
    /// The returned scope logs textBegin when opened and textEnd when disposed.
    /// </summary>
    IDisposable BeginScope(string textBegin, string textEnd);
}

/// <summary>
/// Read-only startup switches; PreInitCommands is a mutable list even though the property itself
/// has no setter.
/// </summary>
public interface IStartupParameters
{
    bool EnableRpc { get; }
    List<string> PreInitCommands { get; }
    bool SetWorkingDirectory { get; }
    bool Standalone { get; }
    bool StartWithRtxEnabled { get; }
    bool StartWithDlssEnabled { get; }
}

/// <summary>
/// Field order and Pack = 4 fix the in-memory layout of this struct, so reordering, adding or
/// retyping a field changes what native code reads at each offset.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 4)]
public struct IndexCollectorEltador
{
    /// <summary>
    /// IndexStart and NumIndices together describe one range in an index buffer; for example
    /// IndexStart 300 and NumIndices 60 cover indices 300 through 359.
    /// </summary>
    public int IndexStart;
    public int NumIndices;
    /// <summary>
    /// Front and back faces of the same index range may each carry their own material id.
    /// </summary>
    public int FrontFacematerialID;
    public int BackFacematerialID;
}

/// <summary>
/// Values are explicit, so members can be reordered without changing their numbers, but an existing
/// number must not be reused for a different meaning.
/// </summary>
public enum MaterialType
{
    DEFAULT = 0,
    GRASS = 1,
    WATER = 2,
    FOLIAGE = 3,
    CLEARCOAT = 4,
}

/// <summary>
/// The numbering starts at 1 rather than 0, so default(MouseButton) is not a named button.
/// </summary>
public enum MouseButton
{
    Left = 1,
    Middle = 2,
    Right = 3,
    /// <summary>
    /// Wheel is listed as a button here, while wheel movement itself is passed through
    /// AddWheelDelta.
    /// </summary>
    Wheel = 4
}

public enum MultiAssetPlacementAreaSelectionMethod
{
    SELECTION_METHOD_RECTANGLE = 0,
    SELECTION_METHOD_CIRCLE = 1,
    SELECTION_METHOD_FLOOD_FILL = 2
}

public enum MultiAssetPlacementDistributionType
{
    DISTRIBUTION_TYPE_GRID = 0,
    DISTRIBUTION_TYPE_JITTERED_GRID = 1,
    DISTRIBUTION_TYPE_RANDOM = 2
}

public enum PlaceholderEditKind
{
    TRANSLATION = 0,
    ROTATION = 1,
    SCALE = 2
}

/// <summary>
/// OFF and ON are pinned to 0 and 1.
/// </summary>
public enum RayTracedSunShadowStatusChange
{
    OFF = 0,
    ON = 1,
}

/// <summary>
/// Values are combined as bits, so each new member must take its own power of two.
/// </summary>
[Flags]
public enum RpcPlacementFlags
{
    FIT_AABB = 1 << 0
}

/// <summary>
/// Each event takes a distinct bit, so several events can be tested or combined in one mask, such
/// as the eventMask parameters taken by the interaction callbacks.
/// </summary>
public enum ScreenAreaSelectionEvent
{
    START_SELECTION = 1 << 0,
    UPDATE_SELECTION = 1 << 1,
    END_SELECTION = 1 << 2
}

/// <summary>
/// Values follow declaration order and rise with severity, from INFORMATION at 0 to ERROR at 2.
/// </summary>
public enum RendererLogLevel
{
    INFORMATION,
    WARNING,
    ERROR,
}

public enum SceneEntityType
{
    GEOMETRY,
    PLACEHOLDER
}

public enum SelectionStatusChange
{
    HOVERED,
    SELECTED,
    DESELECTED
}

public enum StandaloneMode
{
    PLAIN,
    SLIM,
    WEB
}

/// <summary>
/// Members have no explicit values and take values by declaration order, so inserting one changes
/// the numbers of the members after it.
/// </summary>
public enum VideoCheckResult
{
    /// <summary>
    /// The filetype of the texture is not supported.
    /// </summary>
    INVALID_FILEFORMAT,
    /// <summary>
    /// Failed to load necessary dll file. This is a rare error that can happen when a problem occured during installation of Eltador.
    /// </summary>
    DLL_LOAD_ERROR,
    /// <summary>
    /// Failed to load the video file.
    /// </summary>
    INVALID_VIDEO,
    /// <summary>
    /// Failed to load video file because the video codec is not supported. Try transcoding the video.
    /// </summary>
    UNSUPPORTED_CODEC,
    /// <summary>
    /// The video can be loaded without errors.
    /// </summary>
    SUCCESS,
    /// <summary>
    /// This platform is not supported. Currently video textures only work in Windows.
    /// </summary>
    NOTSUPPORTED
}

/// <summary>
/// Only INVISIBLE is pinned to 0; the others follow in declaration order, so inserting a member
/// shifts every later value.
/// </summary>
public enum WindowMode
{
    INVISIBLE = 0,
    FLOATING,
    NOACTIVE,
    FULLSCREEN,
    WRAPPED,
}
