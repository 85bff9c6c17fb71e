using static Eltador.RendererApi.EltadorAPI;

namespace Eltador.RendererApi;

/// <summary>
/// Contains the result of a camera transition, including Eltador result and transition result.
/// </summary>
public readonly struct CameraTransitionResult
{
    /// <summary>
    /// Initializes a new instance of the <see cref="CameraTransitionResult"/> struct.
    /// </summary>
    /// <param name="eltadorResult">The Eltador result of the operation.</param>
    /// <param name="transitionResult">The result of the camera transition.</param>
    public CameraTransitionResult(EltadorResult eltadorResult, EltadorAPI.CameraTransitionEnded transitionResult)
    {
        // The transition result is only meaningful when this result is OK; on failure it is set to
        // COMPLETED.
        EltadorResult = eltadorResult;
        TransitionResult = transitionResult;
    }

    /// <summary>
    /// Gets the Eltador result of the operation.
    /// </summary>
    public EltadorResult EltadorResult { get; }
    
    /// <summary>
    /// Gets the result of the camera transition.
    /// </summary>
    public CameraTransitionEnded TransitionResult { get; }
}
