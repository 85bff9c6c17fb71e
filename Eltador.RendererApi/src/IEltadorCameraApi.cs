using System.Threading.Tasks;

namespace Eltador.RendererApi
{
    /// <summary>
    /// Camera access through the scope. Every member except SetCameraWithTransitionResult returns
    /// EltadorResult, so errors are reported by value and not thrown.
    /// </summary>
    public interface IEltadorCameraApi
    {
        /// <summary>
        /// Retrieve the current camera settings
        /// </summary>
        /// <param name="camera"> The camera parameters </param>
        /// <returns> EltadorResult </returns>
        EltadorResult GetCamera(out EltadorAPI.CameraParams camera);

        /// <summary>
        /// Set the current camera settings, including its position, pose, and field of view / aperture.
        /// </summary>
        /// <para> Pose is an Euler rotation via angle in radians that is clamped within the range: -Pi to Pi </para>
        /// <param name="camera"> New camera parameters </param>
        /// <param name="transitionFlags"> Additional transition behaviors </param>
        /// <returns> EltadorResult </returns>
        EltadorResult SetCamera(
            in EltadorAPI.CameraParams camera,
            CameraTransitionFlags transitionFlags = CameraTransitionFlags.NONE
        );

        /// <summary>
        /// Async counterpart of SetCamera. It takes the camera by value instead of by in, because
        /// in parameters cannot be captured by async code. The task completes with the transition
        /// outcome, not with the result of starting the transition.
        /// </summary>
        Task<CameraTransitionResult> SetCameraWithTransitionResult(
            EltadorAPI.CameraParams camera,
            CameraTransitionFlags transitionFlags = CameraTransitionFlags.NONE
        );

        /// <summary>
        /// Register a callback to fire when the camera params changed
        /// </summary>
        /// <param name="onCameraParamsChanged"> Callback function </param>
        /// <param name="subscriptionContext"> Context of the callback subscription </param>
        /// <returns> EltadorResult </returns>
        EltadorResult SubscribeToCameraParamsChanged(
           EltadorAPI.EltadorCallbackCameraParamsChanged onCameraParamsChanged,
           out System.IDisposable subscriptionContext
        );

        /// <summary>
        /// Callback that is fired when the camera's movement mode has changed.
        /// </summary>
        /// <param name="onMovementModeChanged"> Callback function </param>
        /// <param name="subscriptionContext"> Context of the callback subscription </param>
        /// <returns> EltadorResult </returns>
        EltadorResult SubscribeToMovementModeChanged(
            EltadorAPI.EltadorCallbackMovementModeChanged onMovementModeChanged,
            out System.IDisposable subscriptionContext
        );
    }
}
