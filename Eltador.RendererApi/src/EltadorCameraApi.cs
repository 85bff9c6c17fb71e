using System;
using System.Threading.Tasks;
using static Eltador.RendererApi.EltadorAPI;
using GlmSharp;

namespace Eltador.RendererApi;

/// <summary>
/// Eltador Camera API wrapper.
/// </summary>
/// <remarks>
/// Contains all Eltador API entries for cameras working with immediate mode runtime instance.
/// </remarks>
internal class EltadorCameraApi : IEltadorCameraApi
{
    /// <summary>
    /// Handle holding the eltador api and the initialized runtime instance. Reference can be shared with other API
    /// instances if they use the same instance
    /// </summary>
    private readonly IEltadorApiHandle _eltadorHandle;

    /// <summary>
    /// Creates a new API instance.
    /// </summary>
    /// <param name="eltadorHandle">Handle to the Eltador API and the initialized runtime instance.</param>
    public EltadorCameraApi(IEltadorApiHandle eltadorHandle)
    {
        // The handle can be shared with other API wrappers that use the same runtime instance.
        _eltadorHandle = eltadorHandle;
    }

    /// <summary>
    /// Gets the current camera data.
    /// </summary>
    /// <param name="camera">(in) camera struct to be initialized, (out) camera struct with all current camera information</param>
    /// <returns>The Result of calling the funtion</returns>
    public EltadorResult GetCamera(out CameraParams camera)
    {
        // The engine fills the struct, including ActiveFields, so only the fields it marked are
        // readable.
        var result = _eltadorHandle.Api.Eltador_GetCamera(_eltadorHandle.Instance, out camera);
        _eltadorHandle.HandleResult(result, nameof(GetCamera));
        return result;
    }

    /// <summary>
    /// Sets the current camera parameters to the values specified in the camera argument. Optionally, the new camera can also be interpolated.
    /// </summary>
    /// <param name="camera">Structure that defines the new camera. Active fields hold the values to be set.</param>
    /// <param name="transitionFlags">One or several flags that control the camera transition</param>
    /// <returns>The Result of calling the funtion</returns>
    /// <remarks>
    /// Initialization without resolution, position, or orientation is recommended.
    /// </remarks>
    public EltadorResult SetCamera(in CameraParams camera, CameraTransitionFlags transitionFlags)
    {
        // Passing null as the last argument requests no notification when the transition ends.
        var result = _eltadorHandle.Api.Eltador_SetCamera(_eltadorHandle.Instance, in camera, transitionFlags, null);
        _eltadorHandle.HandleResult(result, nameof(SetCamera));
        return result;
    }

    /// <summary>
    /// Sets the current camera parameters to the values specified in the camera argument. Optionally, the new camera can also be interpolated.
    /// </summary>
    /// <param name="camera">Structure that defines the new camera. Active fields hold the values to be set.</param>
    /// <param name="transitionFlags">One or several flags that control the camera transition</param>
    /// <returns>Task returning the result of the transtition </returns>
    public async Task<CameraTransitionResult> SetCameraWithTransitionResult(CameraParams camera, CameraTransitionFlags transitionFlags)
    {
        // The callback can run on an engine thread; the task completes from whichever side
        // finishes first.
        CameraTransitionResult cameraTransitionResult;
        var result = EltadorResult.OK;
        var tcs = new TaskCompletionSource<CameraTransitionResult>();
        var resultCallback = new EltadorCallbackCameraTransitionEnded(terminationCause =>
        {
            // result is captured by reference, so the callback reports the value set by the
            // SetCamera call below.
            cameraTransitionResult = new CameraTransitionResult(result, terminationCause);
            tcs.SetResult(cameraTransitionResult);
        });
        
        // The delegate is pinned so the engine can call it later; the handle is freed once the
        // task finishes.
        _ = MarshalExtensions.MakePinnedDelegate(resultCallback, out var handle);
        var subscriptionContext = new CallbackHandleWrapper(handle);

        result = _eltadorHandle.Api.Eltador_SetCamera(_eltadorHandle.Instance, in camera, transitionFlags, resultCallback);
        _eltadorHandle.HandleResult(result, nameof(SetCameraWithTransitionResult));
        
        // On failure the engine is assumed not to call back, so the task completes here with
        // COMPLETED; a later callback would throw on SetResult a second time.
        if (result != EltadorResult.OK)
        {
            cameraTransitionResult = new CameraTransitionResult(result, CameraTransitionEnded.COMPLETED);
            tcs.SetResult(cameraTransitionResult);
        }

        // The pinned callback is released only once the task has completed, so an interrupted or
        // finished transition frees it.
        _ = tcs.Task.ContinueWith(_ => subscriptionContext.Dispose());

        return await tcs.Task;
    }
    
    /// <summary>
    /// Subscribes to camera parameter changes for a given Eltador instance.
    /// </summary>
    /// <param name="onCameraParamsChanged">Callback that is supposed to be called on changed camera params</param>
    /// <param name="subscriptionContext">IDisposable to deregister the callback</param>
    /// <returns>Result of the function call</returns>
    public EltadorResult SubscribeToCameraParamsChanged(EltadorCallbackCameraParamsChanged onCameraParamsChanged, out IDisposable subscriptionContext)
    {
        // The pinned handle outlives this call; the caller must dispose the returned context to
        // release it.
        var eltadorCallbackCameraParamsChanged = MarshalExtensions.MakePinnedDelegate(onCameraParamsChanged, out var handle);
        subscriptionContext = new CallbackHandleWrapper(handle);
        var result = _eltadorHandle.Api.Eltador_RegisterCameraParamsChanged(_eltadorHandle.Instance, eltadorCallbackCameraParamsChanged);
        _eltadorHandle.HandleResult(result, nameof(SubscribeToCameraParamsChanged));
        return result;
    }

    /// <summary>
    /// Subscribes to movement mode changes for a given Eltador instance.
    /// </summary>
    /// <param name="onMovementModeChanged">Callback that is supposed to be called on movement mode changes</param>
    /// <param name="subscriptionContext">IDisposable to deregister the callback</param>
    /// <returns>Result of the function call</returns>
    public EltadorResult SubscribeToMovementModeChanged(EltadorCallbackMovementModeChanged onMovementModeChanged, out IDisposable subscriptionContext)
    {
        var eltadorCallbackMovementModeChanged = MarshalExtensions.MakePinnedDelegate(onMovementModeChanged, out var handle);
        subscriptionContext = new CallbackHandleWrapper(handle);
        var result = _eltadorHandle.Api.Eltador_RegisterMovementModeChanged(_eltadorHandle.Instance, eltadorCallbackMovementModeChanged);
        _eltadorHandle.HandleResult(result, nameof(SubscribeToMovementModeChanged));
        return result;
    }
}
