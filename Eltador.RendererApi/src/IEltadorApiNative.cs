using System;
using System.Runtime.InteropServices;
using System.Text;
using GlmSharp;

namespace Eltador.RendererApi
{
    public partial interface IEltadorApiNative
    {
        /// <summary>
        /// Copies the last error text for this instance into message. Size message to hold at least
        /// maxLength characters, because maxLength tells native code how much it may write. Call
        /// this after any result other than PENDING from Eltador_Initialize_From_Plugin.
        /// </summary>
        EltadorResult Eltador_GetLastError(IntPtr eltadorInstance, StringBuilder message, ulong maxLength);

        // This is the main initialization function for the Eltador API. 
        //
        // It can initialize both plugins and the stand alone application. 
        // When this function returns Eltador is in the process of initialization.
        //
        // The way to determine when Eltador is finished with init depends on the caller.
        // This may be the next call to Eltador which will be Eltador_UpdateWorld().
        // This function will return EVERY FRAME with the current state of Eltador.
        // Or it will be a call to Eltador_WaitForLoopModeIdle to really block 
        // until Eltador is ready.
        //
        // PARAMETERS
        //
        // workingDirectory  - When being called by a plugin this is the technical working directory of
        //                     the 3D modeling application. E.g. the location of the binary/executable.
        //                     NULL when initializing the stand alone application
        //
        // eltador           - [out] pointer to the newly created APIs instance.
        //                     use this to call the other Eltador APIs.
        //
        // onClose           - This function will be called when the renderer was shutdown. It's not called
        //                     when the API is unintialized. It's called when the window is closed.
        //
        // onRendererError   - The callback is triggered when something unexpected went wrong during the rendering
        //
        // standalone        -  - false for initializing plugin
        //                      - true for initializing standalone
        //
        // enableRpc         - For plugins should this instance be remote controlable
        //
        // windowMode        - For plugins - describes how Eltador will render into the plugins 3D viewport
        //                      				Eltador needs to know about this at initialization
        //
        // preInitCommands   -	Commands to be executed before the Eltador initialization is completed.
        //						By default the first run the user presses 'start' for the
        //						renderer and there needs to be a non-black preview of the
        //						scene before we finish initialization. This is to increase
        //						performance. That's why the first simulation is done with
        //						the default commands and after that it's immediately switched
        //						to the commands under the callers control.
        //						This means that default commands are always overruled by the caller.
        //
        // RETURNS
        //
        // Every API function returns EltadorResult.
        // This function will return EltadorResult.PENDING when initialization is still in process.
        // Any other return value indicates failure. Use Eltador_GetLastError() to retrieve more information
        // about the failure.
        //
        // Calling this function every frame will return the current initialization state of Eltador.
        // But calling it again with an eltador parameter holding an already existing instance will cause error.
        // So only call it once and handle the state while there.
        EltadorResult Eltador_Initialize_From_Plugin(
            [MarshalAs(UnmanagedType.LPWStr)] string workingDirectory,
            out IntPtr eltadorInstance, [Optional, DefaultParameterValue(null)] EltadorAPI.EltadorCallbackProc onClose,
            [Optional, DefaultParameterValue(null)] EltadorAPI.EltadorCallbackProcRendererError onRendererError,
            bool standalone = false, bool enableRpc = false, WindowMode windowMode = WindowMode.WRAPPED, [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr)] string[] preInitCommands = null, int numOfPreInitCommands = 0
        );

        /// <summary>
        /// The delegate is marshalled to a native function pointer. Keep a managed reference to it
        /// for as long as it stays registered, or the garbage collector may collect it while native
        /// code can still call it.
        /// </summary>
        EltadorResult Eltador_RegisterOnHmdUsageChanged(
            IntPtr eltadorInstance, EltadorAPI.EltadorCallbackProcHmdUsage onHmdUsageChanged
        );

        /// <summary>
        /// Keep the delegate referenced while it is registered, for the same reason as the HMD
        /// usage callback.
        /// </summary>
        EltadorResult Eltador_RegisterOnRayTracedSunShadowsStatusChange(
            IntPtr eltadorInstance, EltadorAPI.EltadorCallbackRayTracedSunShadowsStatusChange onRayTracedSunShadowsStatusChange
        );

        // Retrieve APIs version
        EltadorResult Eltador_GetVersion(StringBuilder version, ulong maxLength);

        // Retrieve APIs version including build number
        EltadorResult Eltador_GetVersionWithBuild(StringBuilder version, ulong maxLength);

        // Retrieve the path to the directory that contains the log files
        EltadorResult Eltador_GetLogDirectory([MarshalAs(UnmanagedType.LPWStr)] StringBuilder path, ulong maxLength);

        // Terminate an Eltador instance and all modules and hooks Eltador might have attached to the 3D Modeling application.
        //
        // Ensure to always terminate Eltador and not to kill it by terminating the host 3D Modeling application.
        // Otherwise there's a risk of crashing the host process.
        //
        // Will return NOT_INITIALIZED when calling with already uninitialized instance
        EltadorResult Eltador_Uninitialize(ref IntPtr eltadorInstance);

        // Begin a world update. Add/Remove models, lights or environment settings.
        // This will block any rendering and Eltador_EndUpdateWorld() needs to be called in order to
        // render again.
        EltadorResult Eltador_BeginUpdateWorld(IntPtr eltadorInstance);
        // End a world update. Rendering continues.
        EltadorResult Eltador_EndUpdateWorld(IntPtr eltadorInstance);

        /// <summary>
        /// The initialization comment says this returns every frame with the current state,
        /// including PENDING while start-up is still running, so drive it from the host's frame
        /// loop. onUpdate is optional; keep it referenced if it is passed.
        /// </summary>
        EltadorResult Eltador_UpdateWorld(
            IntPtr eltadorInstance,
            [Optional, DefaultParameterValue(null)] EltadorAPI.EltadorCallbackProc onUpdate
        );

        // Retrieves Eltador's Window handle which represents the client rectangle (the actual drawable area).
        EltadorResult Eltador_GetRenderWindowHandle(
            IntPtr eltadorInstance, out IntPtr windowHandle
        );

        // Blocks until a simulation has finished recording a command buffer.
        EltadorResult Eltador_WaitForLoopModeIdle(IntPtr eltador);

        // ExecuteConsoleCommand executes a single console command, or a sequence of
        // multiple console commands. If waitForExecution == true, the function
        // blocks until the command(s) have finished being executed.
        // If the passed command is separated by line breaks ('\n'), it will execute
        // every command that is before or between line breaks, but none after it.
        // For executing multiple commands within a single call (i.e. without smaller
        // calls in between), you can pass them in one string in the form of
        //
        // "command1 --arg1 --arg2;command2 --arg5".
        // (might be without or without a line break, but his example is
        // with line breaks for legibility).

        // Caution:
        //	Some commands can take longer to execute than others and using them
        //	in combination with the above multi execution strings may cause performance drops.
        EltadorResult Eltador_ExecuteConsoleCommand(IntPtr eltadorInstance, [MarshalAs(UnmanagedType.LPWStr)] string command, bool waitForExecution = false);

        // Will also clear and reset following world settings: light, environment
        EltadorResult Eltador_ClearWorld(IntPtr eltadorInstance);

        // Defining a unique identifier for a model allows to create multiple instances of that model.
        // Eltador internally uses this id to group & reference instances.
        EltadorResult Eltador_CreateModelFromGeometry(IntPtr eltadorInstance, int modelDataId, in ModelGeometryParams modelGeometryParams);
        /// <summary>
        /// Extended variant of Eltador_CreateModelFromGeometry. modelDataId follows the same rule:
        /// one unique id per model, which instances later refer to.
        /// </summary>
        EltadorResult Eltador_CreateModelFromGeometryExtended(IntPtr eltadorInstance, int modelDataId, in ModelGeometryParamsExtended modelGeometryParamsExtended);
        /// <summary>
        /// Creates model data from RPC parameters under modelDataId. Instances reference it through
        /// the same id passed to Eltador_AddModelInstance.
        /// </summary>
        EltadorResult Eltador_CreateModelFromRPCData(IntPtr eltadorInstance, int modelDataId, in ModelRpcParams rpcDataParams);

        /// <summary>
        /// Loads model data from an asset file under modelDataId. The filename is marshalled as a
        /// wide string.
        /// </summary>
        EltadorResult Eltador_CreateModelFromAssetFile(
            IntPtr eltadorInstance, int modelDataId, [MarshalAs(UnmanagedType.LPWStr)] string filename
        );



        // Defining a unique id for an instance allows of performing modifications on that instance.
        EltadorResult Eltador_AddModelInstance(
            IntPtr eltadorInstance, int modelDataId, int modelInstanceId, in ModelInstanceParams modelInstanceParams
        );

        // Batch run 'Eltador_AddModelInstance'.
        //
        // It's fine to have that as an extended function else couldn't call it from .net
        // due to the byte pointer inside the struct.
        EltadorResult Eltador_AddModelInstances(
            IntPtr eltadorInstance,
            uint numInstances,
            [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] ModelEntityId[] instances,
            [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] ModelInstanceParams[] instanceParams,
            [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1), Optional, DefaultParameterValue(null)] EltadorResult[] results
        );

        /// <summary>
        /// An instance is addressed by the pair of modelDataId and instanceId, the same pair that
        /// was passed to Eltador_AddModelInstance.
        /// </summary>
        EltadorResult Eltador_RemoveModelInstance(
           IntPtr eltadorInstance, int modelDataId, int instanceId
       );

        // Batch run 'Eltador_RemoveModelInstance'
        EltadorResult Eltador_RemoveModelInstances(
            IntPtr eltadorInstance,
            uint numInstances,
            [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] ModelEntityId[] instances,
            [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1), Optional, DefaultParameterValue(null)] EltadorResult[] results
        );

        /// <summary>
        /// Removes the model data registered under modelDataId.
        /// </summary>
        EltadorResult Eltador_RemoveModel(
           IntPtr eltadorInstance, int modelDataId
       );

        // Remove all materials once.
        // This is more efficient than removing them one by one.
        EltadorResult Eltador_RemoveAllMaterials(IntPtr eltadorInstance);

        // Add a material with associated textures that can be applied to a model/instance.
        EltadorResult Eltador_AddMaterial(IntPtr eltadorInstance, int uniqueId, in MaterialParameter mparams, in TextureParams texParams);
        /// <summary>
        /// uniqueId must be the id used in Eltador_AddMaterial.
        /// </summary>
        EltadorResult Eltador_RemoveMaterial(IntPtr eltadorInstance, int uniqueId);

        // DetectBumpMapType queries a bump/normal map image to see whether it contains
        // standard world-space normal directions, or tangent-space directions. This
        // determination is controlled by the image filename containing "_ws." for
        // world-space, and "_ts." for tangent-space.
        //
        // Return: The type of normal map, or BumpMapKind.NONE if the image is
        //		   not valid.
        BumpMapKind Eltador_DetectBumpMapType([MarshalAs(UnmanagedType.LPWStr)] string filename);
        /// <summary>
        /// Buffer variant of Eltador_DetectBumpMapType. There is no filename here to carry the
        /// "_ws." or "_ts." marker, and mimeType names the image format. bytesCount should equal
        /// the number of valid bytes in imageBytes.
        /// </summary>
        BumpMapKind Eltador_DetectBumpMapTypeFromBuffer(byte[] imageBytes, int bytesCount, [MarshalAs(UnmanagedType.LPWStr)] string mimeType);

        /****** SKYLIGHT ******/

        // SetLight adds a light to the scene. These lights can be used in conjunction with
        // and in addition to the sketchup lights.
        // Only supporting directional lights at the moment.

        EltadorResult Eltador_AddLight(IntPtr eltadorInstance, int uniqueId, in EltadorAPI.LightParams lightParams);
        /// <summary>
        /// uniqueId must be the id used in Eltador_AddLight.
        /// </summary>
        EltadorResult Eltador_RemoveLight(IntPtr eltadorInstance, int uniqueId);
        /// <summary>
        /// Day, month and year are whole numbers, while hour is a float so that it can hold part of
        /// an hour.
        /// </summary>
        EltadorResult Eltador_SetDate(IntPtr eltadorInstance, int day, int month, int year, float hour);
        /// <summary>
        /// The offset from GMT is a float, so a zone such as +5.5 hours can be expressed.
        /// </summary>
        EltadorResult Eltador_SetTimeZone(IntPtr eltadorInstance, float diffHoursToGmt);
        /// <summary>
        /// Rotates the north direction by angleOffset.
        /// </summary>
        EltadorResult Eltador_SetNorthAngleOffset(IntPtr eltadorInstance, float angleOffset);
        /// <summary>
        /// Fills timeData with the current date and time settings.
        /// </summary>
        EltadorResult Eltador_GetDate(IntPtr eltadorInstance, out EltadorAPI.TimeData timeData);
        /// <summary>
        /// Sets every field of TimeData in one call instead of through Eltador_SetDate and
        /// Eltador_SetTimeZone separately.
        /// </summary>
        EltadorResult Eltador_SetFullDate(IntPtr eltadorInstance, in EltadorAPI.TimeData timeData);
        /// <summary>
        /// Keep the callback delegate referenced while it is registered.
        /// </summary>
        EltadorResult Eltador_SetDateParamsChangedCallback(IntPtr eltadorInstance, EltadorAPI.EltadorCallbackDateParamsChange callback);

        // DEBUG / DEBUG
        // Return all rpc mappings (all rows of the table) that Eltador got from Sketchup.
        // Will be ignored in release builds.

        EltadorResult Eltador_GetRpcMappings(IntPtr eltadorInstance, out uint count, out IntPtr guids, out IntPtr categories, out IntPtr names);

        // Remove all sound emitters in the scene.
        EltadorResult Eltador_RemoveAllSoundSources(IntPtr eltadorInstance);

        // Adds a Sound Source to the scene
        EltadorResult Eltador_AddSoundSource(IntPtr eltadorInstance, EltadorAPI.SoundSourceParams soundSource);

        // Updates a sound source's inner parameters.
        // This is more efficient than removing adding a source.
        EltadorResult Eltador_UpdateSoundSource(IntPtr eltadorInstance, EltadorAPI.SoundSourceParams soundSource);

        // Removes a specified sound source from the scene by its unique id.
        EltadorResult Eltador_RemoveSoundSource(IntPtr eltadorInstance, int id);

        /// <summary>
        /// Fills cameraParams with the current camera.
        /// </summary>
        EltadorResult Eltador_GetCamera(IntPtr eltador, out EltadorAPI.CameraParams cameraParams);
        /// <summary>
        /// transitionFlags choose the transition behaviour. onCameraTransitionEnded is a delegate
        /// passed to native code, so keep it referenced until the transition has ended.
        /// </summary>
        EltadorResult Eltador_SetCamera(IntPtr eltador, in EltadorAPI.CameraParams cameraParams, CameraTransitionFlags transitionFlags, EltadorAPI.EltadorCallbackCameraTransitionEnded onCameraTransitionEnded);
        /// <summary>
        /// Keep onCameraParamsChanged referenced while it is registered.
        /// </summary>
        EltadorResult Eltador_RegisterCameraParamsChanged(IntPtr eltador, EltadorAPI.EltadorCallbackCameraParamsChanged onCameraParamsChanged);
        /// <summary>
        /// Blocks the caller until numFrames further frames have been rendered. Do not call it from
        /// a thread the renderer relies on to progress.
        /// </summary>
        EltadorResult Eltador_WaitForNumFramesRendered(IntPtr eltador, ulong numFrames);
        /// <summary>
        /// Keep the delegate referenced while it is registered.
        /// </summary>
        EltadorResult Eltador_RegisterMovementModeChanged(IntPtr eltador, EltadorAPI.EltadorCallbackMovementModeChanged onMovementModeChanged);
        /// <summary>
        /// Registers a callback for one key scancode, so each key needs its own registration.
        /// </summary>
        EltadorResult Eltador_RegisterKeyDownCallback(IntPtr eltador, KeyScancode key, EltadorAPI.EltadorCallbackKeyStateChange onKeyStateChanged);
        /// <summary>
        /// Key-up counterpart of Eltador_RegisterKeyDownCallback. It is also per scancode.
        /// </summary>
        EltadorResult Eltador_RegisterKeyUpCallback(IntPtr eltador, KeyScancode key, EltadorAPI.EltadorCallbackKeyStateChange onKeyStateChanged);
        /// <summary>
        /// Keep the delegate referenced while it is registered.
        /// </summary>
        EltadorResult Eltador_RegisterInputDeviceChangeCallback(IntPtr eltador, EltadorAPI.EltadorCallbackInputDeviceChange onInputeDeviceChanged);
        /// <summary>
        /// Returns the input device currently in use.
        /// </summary>
        EltadorResult Eltador_GetInputDevice(IntPtr eltador, out EltadorInputDevice inputDevice);

        // this adds a "Saved View"/"Creative View"/"Name" in the Eltador Sketchup Plugin, and what you need to do to "manage" this view.
        // the id needs to be unique, between scene params and you can apply them through `Eltador_SetCamera()`.
        EltadorResult Eltador_AddView(IntPtr eltador, int id, [MarshalAs(UnmanagedType.LPWStr)] string name, in SceneParams sceneParams);

        // Remove a previously added scene view through the unique id.
        EltadorResult Eltador_RemoveView(IntPtr eltador, int id);

        // Remove all previously added scene views at once.
        // This is more efficient than removing every scene view separately.
        EltadorResult Eltador_RemoveAllViews(IntPtr eltador);

        /// <summary>
        /// Despite its name, the out bool carries the enabled state of selection mode.
        /// </summary>
        EltadorResult Eltador_GetSelectionModeEnabled(IntPtr eltadorInstance, out bool instanceId);
        /// <summary>
        /// Despite its name, the bool sets whether selection mode is enabled.
        /// </summary>
        EltadorResult Eltador_SetSelectionModeEnabled(IntPtr eltadorInstance, bool instanceId);
        /// <summary>
        /// Model and instance ids are uint here, while the model creation functions take int ids.
        /// Convert them consistently between the two.
        /// </summary>
        EltadorResult Eltador_ActivateHoverEffect(IntPtr eltadorInstance, uint modelId, uint instanceId);
        /// <summary>
        /// Uses the same uint pair as Eltador_ActivateHoverEffect.
        /// </summary>
        EltadorResult Eltador_DeactivateHoverEffect(IntPtr eltadorInstance, uint modelId, uint instanceId);
        /// <summary>
        /// Clears hover effects on all entities at once.
        /// </summary>
        EltadorResult Eltador_DeactivateAllHoverEffects(IntPtr eltadorInstance);
        /// <summary>
        /// Uses the same uint id pair as the hover functions.
        /// </summary>
        EltadorResult Eltador_ActivateSelectionEffect(IntPtr eltadorInstance, uint modelId, uint instanceId);
        /// <summary>
        /// Uses the same uint id pair as Eltador_ActivateSelectionEffect.
        /// </summary>
        EltadorResult Eltador_DeactivateSelectionEffect(IntPtr eltadorInstance, uint modelId, uint instanceId);
        /// <summary>
        /// Clears selection effects on all entities at once.
        /// </summary>
        EltadorResult Eltador_DeactivateAllSelectionEffects(IntPtr eltadorInstance);
        /// <summary>
        /// Keep the delegate referenced while it is registered.
        /// </summary>
        EltadorResult Eltador_RegisterEntitySelectionStatusChangeCallback(IntPtr eltadorInstance, EltadorAPI.EltadorCallbackEntitySelectionStatusChanged onEntitySelectionStatusChanged);
        /// <summary>
        /// Keep the delegate referenced while it is registered.
        /// </summary>
        EltadorResult Eltador_RegisterContextMenuOpenCallback(IntPtr eltadorInstance, EltadorAPI.EltadorCallbackContextMenuOpen onContextMenuOpen);

        //Annotations
        EltadorResult Eltador_AddAnnotation(IntPtr eltadorInstance, in Annotation annotation);
        /// <summary>
        /// annotationId identifies an annotation added through Eltador_AddAnnotation.
        /// </summary>
        EltadorResult Eltador_RemoveAnnotation(IntPtr eltadorInstance, int annotationId);
        /// <summary>
        /// Removes all annotations in one call.
        /// </summary>
        EltadorResult Eltador_RemoveAllAnnotations(IntPtr eltadorInstance);
        /// <summary>
        /// Keep the delegate referenced while it is registered.
        /// </summary>
        EltadorResult Eltador_RegisterAnnotationSelectionChangedCallback(IntPtr eltadorInstance, EltadorAPI.EltadorCallbackAnnotationSelectionStatusChanged onAnnotationSelectionStatusChanged);

        //Standalone
        EltadorResult Eltador_StartCreateStandalone(IntPtr eltadorInstance, [MarshalAs(UnmanagedType.LPWStr)] string dir, [MarshalAs(UnmanagedType.LPWStr)] string standaloneName, StandaloneMode mode, [Optional, DefaultParameterValue(null)] EltadorAPI.CallbackProcExt onFinish);

        /// <summary>
        /// Needs no instance and returns a plain bool instead of EltadorResult.
        /// </summary>
        bool Eltador_ValidateSkyboxFile([MarshalAs(UnmanagedType.LPWStr)] string fileName);

        /*	Extract Skybox information from an HDR file
            @param fileName needs to point to a HDR file
            @param skyboxParams contains the generated parameters after this function succeeded
            @return EltadorResult
        */
        EltadorResult Eltador_ExtractSkyboxParameters([MarshalAs(UnmanagedType.LPWStr)] string filename, out EltadorAPI.SkyboxParams skyboxParams);

        // Videopath
        EltadorResult Eltador_StartVideoCapturing(IntPtr eltador, [MarshalAs(UnmanagedType.LPWStr)] string fileName, [Optional, DefaultParameterValue(null)] EltadorAPI.EltadorCallbackProc onFinished, [Optional, DefaultParameterValue(null)] EltadorAPI.EltadorCallbackProcProgress onUpdate, bool waitForCmdExecution = true);
        /// <summary>
        /// Previews the video path between two keyframe indices. onFinished is optional; keep it
        /// referenced if it is passed.
        /// </summary>
        EltadorResult Eltador_StartVideoPreview(IntPtr eltador, int startKeyframeIndex, int endKeyframeIndex, [Optional, DefaultParameterValue(null)] EltadorAPI.EltadorCallbackProc onFinished);

        /// <summary>
        /// The returned array's length comes from bytesCount, because SizeParamIndex is 2. The
        /// bytes are in the same serialized form that Eltador_SetVideopath accepts.
        /// </summary>
        EltadorResult Eltador_GetVideopath(IntPtr eltador, [Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2)] out byte[] serializedVideopath, out int bytesCount);
        /// <summary>
        /// bytesCount should equal the number of bytes taken from serializedVideopath, normally the
        /// count returned by Eltador_GetVideopath.
        /// </summary>
        EltadorResult Eltador_SetVideopath(IntPtr eltador, byte[] serializedVideopath, int bytesCount);
        /// <summary>
        /// Reports whether the video editor is enabled.
        /// </summary>
        EltadorResult Eltador_GetVideoEditorState(IntPtr eltador, out bool enabled);
        /// <summary>
        /// Turns the video editor on or off.
        /// </summary>
        EltadorResult Eltador_SetVideoEditorState(IntPtr eltador, bool enabled);
        /// <summary>
        /// Valid keyframe indices for the keyframe functions depend on this count.
        /// </summary>
        EltadorResult Eltador_GetVideoPathKeyframeCount(IntPtr eltador, out uint keyframeCount);
        /// <summary>
        /// Reads the video path settings.
        /// </summary>
        EltadorResult Eltador_GetVideoPathParameters(IntPtr eltador, out VideoPathParams parameters);
        /// <summary>
        /// Writes the video path settings.
        /// </summary>
        EltadorResult Eltador_SetVideoPathParameters(IntPtr eltador, in VideoPathParams parameters);
        /// <summary>
        /// index selects the keyframe to read.
        /// </summary>
        EltadorResult Eltador_GetKeyframeParameters(IntPtr eltador, int index, out Keyframe keyframe);
        /// <summary>
        /// index defaults to -1 when omitted. Pass an explicit index to place the new keyframe at a
        /// given position.
        /// </summary>
        EltadorResult Eltador_CreateKeyframe(IntPtr eltador, in Keyframe keyframe, [Optional, DefaultParameterValue(-1)] int index);
        /// <summary>
        /// Replaces the keyframe at index.
        /// </summary>
        EltadorResult Eltador_UpdateKeyframe(IntPtr eltador, in Keyframe keyframe, int index);
        /// <summary>
        /// Deletes the keyframe at index, which can change the indices of the keyframes that follow
        /// it.
        /// </summary>
        EltadorResult Eltador_DeleteKeyframe(IntPtr eltador, int index);
        /// <summary>
        /// Removes every keyframe in one call.
        /// </summary>
        EltadorResult Eltador_DeleteAllKeyframes(IntPtr eltador);
        /// <summary>
        /// Enters the keyframe at index.
        /// </summary>
        EltadorResult Eltador_EnterKeyframe(IntPtr eltador, int index);
        /// <summary>
        /// Returns the index of the keyframe currently entered.
        /// </summary>
        EltadorResult Eltador_GetEnteredKeyframe(IntPtr eltador, out int index);
        /// <summary>
        /// Leaves the keyframe entered with Eltador_EnterKeyframe.
        /// </summary>
        EltadorResult Eltador_LeaveKeyframe(IntPtr eltador);
        /// <summary>
        /// Keep the delegate referenced while it is registered.
        /// </summary>
        EltadorResult Eltador_RegisterOnKeyframeEnteredInteractivelyCallback(IntPtr eltador, EltadorAPI.EltadorCallbackKeyframeEnteredInteractively onEntered);
        /// <summary>
        /// Keep the delegate referenced while it is registered. The parameter name here is
        /// onEntered, although this is the keyframe-created callback.
        /// </summary>
        EltadorResult Eltador_RegisterOnKeyframeCreatedInteractivelyCallback(IntPtr eltador, EltadorAPI.EltadorCallbackKeyframeCreatedInteractively onEntered);

        //Capturing

        EltadorResult Eltador_StartScreenshotCapturing(IntPtr eltador, [MarshalAs(UnmanagedType.LPWStr)] string fileName, [Optional, DefaultParameterValue(null)] EltadorAPI.EltadorCallbackProc onFinished, [Optional, DefaultParameterValue(null)] EltadorAPI.EltadorCallbackProcProgress onUpdate, bool waitForCmdExecution = true);
        /// <summary>
        /// Takes a file pattern instead of a single file name because a batch writes several
        /// images. The callbacks are optional; keep them referenced until capturing finishes.
        /// </summary>
        EltadorResult Eltador_StartBatchScreenshotCapturing(IntPtr eltador, [MarshalAs(UnmanagedType.LPWStr)] string filePattern, [Optional, DefaultParameterValue(null)] EltadorAPI.EltadorCallbackProc onFinished, [Optional, DefaultParameterValue(null)] EltadorAPI.EltadorCallbackProcProgress onUpdate, bool waitForCmdExecution = true);
        /// <summary>
        /// Same callback rules as the screenshot capture functions.
        /// </summary>
        EltadorResult Eltador_StartPanoramaCapturing(IntPtr eltador, [MarshalAs(UnmanagedType.LPWStr)] string fileName, [Optional, DefaultParameterValue(null)] EltadorAPI.EltadorCallbackProc onFinished, [Optional, DefaultParameterValue(null)] EltadorAPI.EltadorCallbackProcProgress onUpdate, bool waitForCmdExecution = true);
        /// <summary>
        /// Cancels the capture in progress.
        /// </summary>
        EltadorResult Eltador_CancelCapturing(IntPtr eltador);
        /// <summary>
        /// Needs no instance. The result arrives as a native pointer and a byte count, so copy it
        /// into managed memory, for example with Marshal.Copy, before using it.
        /// </summary>
        EltadorResult Eltador_ConvertToPng(byte[] imageBytes, int bytesCount, out IntPtr convertedImageBytes, out int convertedImageBytesCount);

        // Console
        EltadorResult Eltador_SetConsoleEnabled(IntPtr eltador, bool enableConsole);

        /* Checks whether Eltador 3.5 supports hardware video decoding for a specific given file
         * 
         * @param videoPath the path to the video
         */
        VideoCheckResult Eltador_CheckVideoTextureSupport([MarshalAs(UnmanagedType.LPWStr)] string videoPath);

        /* Generates a thumbnail for a video file if support for this file is given
         * 
         * @param videoPath the path to the video
         * @param thumbnailOutputPath the path where the thumbnail image should be located at
         */
        EltadorResult Eltador_GenerateVideoThumbnail([MarshalAs(UnmanagedType.LPWStr)] string videoPath, [MarshalAs(UnmanagedType.LPWStr)] string thumbnailOutputPath);

        // Query the enum flags which GPU features are supported by Eltador.
        // This should only be called before initializing Eltador.
        EltadorResult Eltador_GetSupportedGPUFeatureFlags(out GpuFeatureFlags gpuFeatureFlags);

        // Query information about all GPUs.
        // This should only be called before initializing Eltador.
        //
        // Eltador_QueryGPUInformation expects an array from the caller with a size that fits
        // the expected number of GPUs. The size of the array can be defined using the helper function
        // Eltador_GetMaxNumGPUs(); gets the recommended amount (might be 0?).
        //
        // On completion the SupportedGPUInfo array contains information about the system's available GPUs and
        // numGpus contains the number of available GPUs (<= gpuInfoArraySize).
        // SelectedGpuIndex is an index into the array and shows which GPU will render Eltador. The
        // order of the array entries is arbitrary, so don't assume any specific correlation between
        // index and deviceId of the GPU.
        EltadorResult Eltador_QueryGPUInformation(
            int arraySize,
            [In, Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)]
            GpuInformation[] gpuInfo,
            out uint numGpus,
            out uint selectedGpuIndex
        );


        //Entity Groups

        EltadorResult Eltador_CreateEntityGroup(IntPtr eltadorInstance, int groupId);
        /// <summary>
        /// groupId must be an id created with Eltador_CreateEntityGroup.
        /// </summary>
        EltadorResult Eltador_RemoveEntityGroup(IntPtr eltadorInstance, int groupId);
        /// <summary>
        /// SizeParamIndex 2 means numInstances sets the length of both instances and results. If
        /// results is passed, it must have at least numInstances entries.
        /// </summary>
        EltadorResult Eltador_AddModelInstancesToEntityGroup(
            IntPtr eltadorInstance,
            int groupId,
            uint numInstances,
            [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2)] ModelEntityId[] instances,
            [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2), Optional, DefaultParameterValue(null)] EltadorResult[] results
        );
        /// <summary>
        /// Same array-length rule as Eltador_AddModelInstancesToEntityGroup.
        /// </summary>
        EltadorResult Eltador_RemoveModelInstancesFromEntityGroup(
            IntPtr eltadorInstance,
            int groupId,
            uint numInstances,
            [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2)] ModelEntityId[] instances,
            [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2), Optional, DefaultParameterValue(null)] EltadorResult[] results
        );
        /// <summary>
        /// Same array-length rule as the model variant, applied to placeholder instances.
        /// </summary>
        EltadorResult Eltador_AddPlaceholderInstancesToEntityGroup(
            IntPtr eltadorInstance,
            int groupId,
            uint numInstances,
            [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2)] ModelEntityId[] instances,
            [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2), Optional, DefaultParameterValue(null)] EltadorResult[] results
        );
        /// <summary>
        /// Same array-length rule as the model variant.
        /// </summary>
        EltadorResult Eltador_RemovePlaceholderInstancesFromEntityGroup(
            IntPtr eltadorInstance,
            int groupId,
            uint numInstances,
            [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2)] ModelEntityId[] instances,
            [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2), Optional, DefaultParameterValue(null)] EltadorResult[] results
        );
        /// <summary>
        /// The bounding box is delivered through the callback. Keep the callback referenced until
        /// it has fired.
        /// </summary>
        EltadorResult Eltador_GetEntityGroupBoundingBox(IntPtr eltadorInstance, int groupId
            , [Optional, DefaultParameterValue(null)] EltadorAPI.EltadorCallbackEntityGroupBoundingBox callback
        );

        //Interaction
        EltadorResult Eltador_EnterSceneInteractionMode(IntPtr eltadorInstance);
        /// <summary>
        /// Leaves the mode entered with Eltador_EnterSceneInteractionMode.
        /// </summary>
        EltadorResult Eltador_LeaveSceneInteractionMode(IntPtr eltadorInstance);

        /// <summary>
        /// These arrays are passed as raw pointers, so the caller must allocate or pin memory for
        /// numInstances entries each and keep it valid for the whole call.
        /// </summary>
        EltadorResult Eltador_SetModelHighlights(IntPtr eltadorInstance, uint numInstances, IntPtr modelInstances, EntityVisualEffects visualEffectType, IntPtr highlightParams, IntPtr results);

        /// <summary>
        /// Raw pointers, as in Eltador_SetModelHighlights, each pointing to memory for
        /// numInstances entries.
        /// </summary>
        EltadorResult Eltador_RemoveModelHighlights(
            IntPtr eltadorInstance,
            uint numInstances,
            IntPtr modelInstances,
            IntPtr results
        );
        /// <summary>
        /// Placeholder counterpart of Eltador_SetModelHighlights, with the same raw pointer rules.
        /// </summary>
        EltadorResult Eltador_SetPlaceholderHighlights(
            IntPtr eltadorInstance,
            uint numInstances,
            IntPtr placeholderInstances,
            EntityVisualEffects visualEffectType,
            IntPtr highlightParams,
            IntPtr results
        );

        /// <summary>
        /// Same raw pointer rules as Eltador_RemoveModelHighlights.
        /// </summary>
        EltadorResult Eltador_RemovePlaceholderHighlights(
            IntPtr eltadorInstance,
            uint numInstances,
            IntPtr placeholderInstances,
            IntPtr results
        );

        /// <summary>
        /// Filters events by entity type, group and eventMask. Keep the callback referenced while
        /// it is set.
        /// </summary>
        EltadorResult Eltador_SetOnEntityInteractionCallback(IntPtr eltadorInstance,
            SceneEntityType entityType, int groupId, uint eventMask,
            [Optional, DefaultParameterValue(null)] EltadorAPI.EltadorCallbackMouseEntityInteractionEvent onMouseOver
        );

        /// <summary>
        /// Keep the callback referenced while it is set.
        /// </summary>
        EltadorResult Eltador_SetOnPlaceholderPlacedCallback(IntPtr eltadorInstance,
            [Optional, DefaultParameterValue(null)] EltadorAPI.EltadorCallbackPlaceholderPlaced callback
        );

        //Placeholder

        EltadorResult Eltador_EnterSingleAssetPlacementMode(IntPtr eltadorInstance, uint placeholderId);
        /// <summary>
        /// Leaves single asset placement mode.
        /// </summary>
        EltadorResult Eltador_LeaveSingleAssetPlacementMode(IntPtr eltadorInstance);
        /// <summary>
        /// Enters multi asset placement mode.
        /// </summary>
        EltadorResult Eltador_EnterMultiAssetPlacementMode(IntPtr eltadorInstance);
        /// <summary>
        /// Clears the placement area currently selected.
        /// </summary>
        EltadorResult Eltador_ClearSelectedAssetPlacementArea(IntPtr eltadorInstance);
        /// <summary>
        /// Leaves multi asset placement mode.
        /// </summary>
        EltadorResult Eltador_LeaveMultiAssetPlacementMode(IntPtr eltadorInstance);
        /// <summary>
        /// Chooses how the placement area is selected.
        /// </summary>
        EltadorResult Eltador_SetAssetAreaSelectionMethod(IntPtr eltadorInstance, MultiAssetPlacementAreaSelectionMethod selectionMethod);
        /// <summary>
        /// Sets the width used for rectangle selection.
        /// </summary>
        EltadorResult Eltador_SetRectangleSelectionWidth(IntPtr eltadorInstance, float width);
        /// <summary>
        /// Keep the callback referenced while it is set.
        /// </summary>
        EltadorResult Eltador_SetOnAreaSelectionStateChangedCallback(IntPtr eltadorInstance, EltadorAPI.EltadorCallbackAreaSelectionStateChanged callback);
        /// <summary>
        /// Keep the callback referenced while it is set.
        /// </summary>
        EltadorResult Eltador_SetOnAreaSelectionChangedCallback(IntPtr eltadorInstance, EltadorAPI.EltadorCallbackAreaSelectionChanged callback);
        /// <summary>
        /// placeholderIds carries no size attribute, so numPlaceholders must equal its length. The
        /// result is delivered through the callback, which must stay referenced until it fires.
        /// </summary>
        EltadorResult Eltador_GenerateAssetDistribution(IntPtr eltadorInstance, MultiAssetPlacementDistributionType distributionType, uint numPlaceholders, uint[] placeholderIds, float density, bool isRandomRotationEnabled, float maximumOverlap, EltadorAPI.EltadorCallbackAssetDistributionGenerated callback);

        //Transform Entity Group

        EltadorResult Eltador_SetGroupTranslationCallback(IntPtr eltadorInstance, EltadorAPI.EltadorCallbackGroupTranslationUpdate callback);
        /// <summary>
        /// groupId selects the entity group to translate.
        /// </summary>
        EltadorResult Eltador_EnterGroupTranslationMode(IntPtr eltadorInstance, int groupId);
        /// <summary>
        /// Leaves group translation mode.
        /// </summary>
        EltadorResult Eltador_LeaveGroupTranslationMode(IntPtr eltadorInstance);
        /// <summary>
        /// Cancels the group translation in progress.
        /// </summary>
        EltadorResult Eltador_CancelGroupTranslation(IntPtr eltadorInstance);
        /// <summary>
        /// Sets the direction used for group translation.
        /// </summary>
        EltadorResult Eltador_SetGroupTranslationDirection(IntPtr eltadorInstance, GroupTranslationDirection direction);
        /// <summary>
        /// Shows the rotation marker at rotationPivot.
        /// </summary>
        EltadorResult Eltador_ShowGroupRotationMarker(IntPtr eltadorInstance, vec3 rotationPivot);
        /// <summary>
        /// Hides the rotation marker.
        /// </summary>
        EltadorResult Eltador_HideGroupRotationMarker(IntPtr eltadorInstance);

        /// <summary>
        /// Needs no instance. It combines translation, rotation and scale vectors into a single
        /// mat4.
        /// </summary>
        EltadorResult Eltador_ComposeTransformationMatrix(vec3 translation, vec3 rotation, vec3 scale, out mat4 transformation);
        /// <summary>
        /// Inverse of Eltador_ComposeTransformationMatrix. It splits the mat4 back into
        /// translation, rotation and scale.
        /// </summary>
        EltadorResult Eltador_DecomposeTransformationMatrix(mat4 transformation, out vec3 translation, out vec3 rotation, out vec3 scale);


        //Placeholder Drag Area Selection
        EltadorResult Eltador_EnterDragAreaSelectionMode(IntPtr eltadorInstance);
        /// <summary>
        /// Leaves drag area selection mode.
        /// </summary>
        EltadorResult Eltador_LeaveDragAreaSelectionMode(IntPtr eltadorInstance);
        /// <summary>
        /// Filters by entity type, group and eventMask in the same way as
        /// Eltador_SetOnEntityInteractionCallback. Keep the callback referenced.
        /// </summary>
        EltadorResult Eltador_SetOnDragSelectionUpdateCallback(IntPtr eltadorInstance, SceneEntityType entityType, int groupId, uint eventMask,
            [Optional, DefaultParameterValue(null)] EltadorAPI.EltadorCallbackOnUpdateDragAreaSelection onDragSelectionUpdated
        );

        //Placeholder
        EltadorResult Eltador_CreatePlaceholderModel(IntPtr eltadorInstance, uint placeholderId, in PlaceholderGeometryParams geometry);
        /// <summary>
        /// placeholderId must be an id used with Eltador_CreatePlaceholderModel.
        /// </summary>
        EltadorResult Eltador_RemovePlaceholderModel(IntPtr eltadorInstance, uint placeholderId);
        /// <summary>
        /// Removes all placeholders in one call.
        /// </summary>
        EltadorResult Eltador_RemoveAllPlaceholders(IntPtr eltadorInstance);
        /// <summary>
        /// numInstances sets the length of all three arrays. results is optional.
        /// </summary>
        EltadorResult Eltador_AddPlaceholderInstances(IntPtr eltadorInstance, uint numInstances,
            [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] ModelEntityId[] instances,
            [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] PlaceholderInstanceParams[] instanceParams,
            [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1), Optional, DefaultParameterValue(null)] EltadorResult[] results
        );
        /// <summary>
        /// numInstances sets the length of both arrays.
        /// </summary>
        EltadorResult Eltador_RemovePlaceholderInstances(IntPtr eltadorInstance, uint numInstances,
            [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] ModelEntityId[] instances,
            [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1), Optional, DefaultParameterValue(null)] EltadorResult[] results
        );
        /// <summary>
        /// Sets the minimal placeholder scale.
        /// </summary>
        EltadorResult Eltador_SetMinimalPlaceholderScale(IntPtr eltadorInstance, float minimalScale);
        /// <summary>
        /// Sets the snapping angle for placeholder rotation.
        /// </summary>
        EltadorResult Eltador_SetPlaceholderRotationSnapping(IntPtr eltadorInstance, float snappingAngle);
        /// <summary>
        /// Keep the callback referenced while it is set.
        /// </summary>
        EltadorResult Eltador_SetOnPlaceholderTransformationStatusChangedCallback(IntPtr eltadorInstance,
            [Optional, DefaultParameterValue(null)] EltadorAPI.EltadorCallbackPlaceholderTransformationStatusChanged callback
        );

        /// <summary>
        /// Keep the callback referenced while it is set.
        /// </summary>
        EltadorResult Eltador_SetOnPlaceholderTransformedCallback(IntPtr eltadorInstance,
            [Optional, DefaultParameterValue(null)] EltadorAPI.EltadorCallbackPlaceholderTransformed callback
        );

        // Enter placeholder edit mode
        EltadorResult Eltador_EnterPlaceholderEditMode(IntPtr eltadorInstance, uint placeholderId, uint instanceId, PlaceholderEditKind editKind);
        /// <summary>
        /// Leaves placeholder edit mode.
        /// </summary>
        EltadorResult Eltador_LeavePlaceholderEditMode(IntPtr eltadorInstance);
        /// <summary>
        /// Returns the current transformation of one placeholder instance.
        /// </summary>
        EltadorResult Eltador_GetPlaceholderTransformation(IntPtr eltadorInstance, uint placeholderId, uint instanceId, out mat4 transformation);
        /// <summary>
        /// Cancels the transformation in progress and applies transformationToSet in its place.
        /// </summary>
        EltadorResult Eltador_CancelCurrentPlaceholderTransformation(IntPtr eltadorInstance, mat4 transformationToSet);


        //Intersection Query

        // Queries the intersections of the entities in the specified group with their
        // surroundings, to be used in placeholder edit mode ( @see Eltador_EnterPlaceholderEditMode)
        // The result will be an array of geometry data in the same format as for
        // Eltador_SetModelGeometry (@see Eltador_SetModelGeometry)
        //
		// The operation will be completed asynchronously, so the queryHandle
        // will be passed to the callback function when the result is ready.
	    // See @ref EltadorCallbackGroupIntersectionsComputed
        EltadorResult Eltador_QueryIntersectionsOfGroup(IntPtr eltadorInstance, int groupId, ref int queryHandle,
            [Optional, DefaultParameterValue(null)] EltadorAPI.EltadorCallbackGroupIntersectionsComputed callback
        );

        // Footprint Images

        /*
		* Retrieve the calculated footprint path(s). The algorithm works as follows: 

			1. Triangles are grouped into triangle clusters following a topological criterion: When two triangles are 
				(1) part of the same surface and 
				(2) their distance is smaller than 10cm and 
				(3) they belong to the same object, 
					then they are part of the same cluster of triangles.

			2. A projection onto the plane Z=0 is calculated for each cluster. The polygon(s) of the projection of the 
				cluster's triangles on the ground plane forms the "shadow" of this cluster. "Shadows" that are very 
				small (area < 0,5m²) are discarded at this stage. Very heavily zoned scenes usually produce a large 
				number of small "shadows" (rooms, floors, balconies, ...) which do not change the results significantly, 
				but likely a lot heavier because they significantly increase	the complexity of steps 3-5. This is why 
				they are removed at this stage.

			3. All shadows are merged into clusters of overlapping shadows (i.e. all of its members overlap another member of
				the same cluster) ("conglomerates"). Thus, the union of all shadows will be the union of the non-overlapping
				conglomerates.
				
			4. The polygon defining a conglomerate is the outer polygon of the union of all of its shadows. This outer polygon does 
				include any holes inside the shadows (or gaps between shadows in a conglomerate, as long as they are part of the 
				conglomerate).

				At this stage, we have all the polygons that we actually want to obtain as the final result. However, this 
				should still be post-processed:

			5. Holes in these polygons are treated according to provided threshold sizes:
				* All holes smaller than minHoleSize are removed.
				* Holes larger than minHoleMergeSize are called "external". These are always kept.
				* The remaining holes are called "internal". They are only removed if they are auto-mergeable. A internal hole is 
					classified to be auto-mergeable if the external hole is filled, the result does not overlap any other external
					hole.

				* We could now go far and merge two external holes of the final polygon. However, currently this is not done.

			The output polygons may or may not be convex and might also contain tri-junction vertices! You have been warned.
		*/
        EltadorResult Eltador_RequestFootprintPaths(
            IntPtr eltadorInstance, 
            [Optional, DefaultParameterValue(null)] EltadorAPI.EltadorCallbackFootprintPaths callback,
            IntPtr customData = default(IntPtr));

        //Input
        EltadorResult Eltador_AddMouseDelta(
            IntPtr eltadorInstance,

            // relative delata from where the mouse was the last
            // time this function was called (middle mouse only)
            Int32 posX, Int32 posY,

            // only for RenderModes::DOCUMENTATION
            bool leftMousePressed, bool rightMousePressed,
            bool middleMousePressed,
            float relativePosX, float relativePosY,
            // mouse position relative/in absolute pixel position
            float absolutePosX, float absolutePosY,

            /* eventWithinWindow: 
				True if mouse event was inside the client area of the window.
				This can only be false in case of instance wide mouse grabbing.

				Applications should continue to pass mouse moved events to Eltador while the mouse is moving
				outside the client area, so that camera and other interactions can continue to work as expected.
				This applies for instance to applications utilizing SDL's SetRelativeMouseMode, as well as applications
				using WM_MOUSEMOVE with mouse capture. After the mouse cursor left the window, applications should
				continue to pass mouse cursor events as if the mouse was still within the window (but with eventWithinWindow=false), up
				until reaching a pre-calculated boundary around the window (this boundary is provided via an Eltador callback). 
				From this boundary on, onwards (more exactly, whenever a mouse cursor event occurs that would be placed exactly on that boundary),
				we recommend to no longer pass mouse newly moved events to Eltador (this should hardly happen with SDL->SetRelativeMouseMode, 
				which keeps the cursor at the same position whenever it reaches toward the window border).

				Most interactions (currently camera rotation) will remain active and behave as expected while eventWithinWindow==false.
				Other interactions (currently clicking/hovering over/selecting UI elements and 3D entities alike) will not be possible
				and react accordingly.
			*/
            bool eventWithinWindow
        );

        /// <summary>
        /// The buttons and positions are passed again with each wheel event, just as for mouse
        /// moves.
        /// </summary>
        EltadorResult Eltador_AddWheelDelta(
            IntPtr eltadorInstance, Int32 wheelDelta,
            // only for RenderModes::DOCUMENTATION
            bool leftMousePressed, bool rightMousePressed,
            bool middleMousePressed,
            float relativePosX, float relativePosY,
            // mouse position relative/in absolute pixel position
            float absolutePosX, float absolutePosY
        );

        // stateUpdated							: returns totalHandlersConsumed, Bit Value 8; can be ignored
        // individualHandlersConsumed	: returns individualHandlersConsumed, Bit Value 9; can be ignored
        // mouseOverUI							: returns mouseOverUI, Bit Value 1; can be ignored
        // textInputOpened					: BOX OPEN
        // cursorNeedsDisplay			: CURSOR NEEDS DISPLAY
        // cursorPos							: new cursor position
        // windowNeedsResize			: if you don't want to handle this, RESIZE is the same as Can be ignored;
        // totalHandlersConsumed	: Bits 10, 11, 12, 13; BIT 10 OPEN EXTENDED MENU; BIT 11 SHOW ERROR MESSAGE; BIT 12 SHOW REMINDER WINDOW; BIT 13 SHOW RESTART NEEDED REMINDERWINDOW;

        EltadorResult Eltador_HandleMouseDown(
            IntPtr eltadorInstance, UInt16 button,
            bool leftMousePressed, bool rightMousePressed,
            bool middleMousePressed,
            float relativePosX, float relativePosY,
            // mouse position relative/in absolute pixel position
            float absolutePosX, float absolutePosY
        );

        /// <summary>
        /// Takes the same parameters as Eltador_HandleMouseDown.
        /// </summary>
        EltadorResult Eltador_HandleMouseClick(
            IntPtr eltadorInstance, UInt16 button,
            bool leftMousePressed, bool rightMousePressed,
            bool middleMousePressed,
            float relativePosX, float relativePosY,
            // mouse position relative/in absolute pixel position
            float absolutePosX, float absolutePosY
        );

        /// <summary>
        /// Takes the same parameters as Eltador_HandleMouseDown.
        /// </summary>
        EltadorResult Eltador_HandleMouseDoubleclick(
            IntPtr eltadorInstance, UInt16 button,
            bool leftMousePressed, bool rightMousePressed,
            bool middleMousePressed,
            float relativePosX, float relativePosY,
            // mouse position relative/in absolute pixel position
            float absolutePosX, float absolutePosY
        );

        /// <summary>
        /// Takes the same parameters as Eltador_HandleMouseDown.
        /// </summary>
        EltadorResult Eltador_HandleMouseRelease(
            IntPtr eltadorInstance, UInt16 button,
            bool leftMousePressed, bool rightMousePressed,
            bool middleMousePressed,
            float relativePosX, float relativePosY,
            // mouse position relative/in absolute pixel position
            float absolutePosX, float absolutePosY
        );

        // Virtual SCAN codes (not localized)
        // USB HID codes - see Eltador_InputConsts.h
        EltadorResult Eltador_HandleKeyDownSeparate(
            IntPtr eltadorInstance, UInt16 key
        );

        // EltadorButtonState.PRESSED			: key is pressed
        // EltadorButtonState.HELD			: key is held; applications should use this field to avoid key repeat problems (when passing key repeats)
        EltadorResult Eltador_HandleKeyUp(
                        IntPtr eltadorInstance, UInt16 key
                    );

        /// <summary>
        /// Forwards a single text character, separately from the key scan codes.
        /// </summary>
        EltadorResult Eltador_HandleCharacter(IntPtr eltadorInstance, char character);
    }
}
