namespace Eltador.Cad.RenderingSync;

/// <summary>
/// Represents a state of a render-capture state machine. This can be used to check randering capture state as well as request it.
/// </summary>
public struct CaptureState
{
    /// <summary>
    /// Gets a shared_ptr boolean that is initialized to false and stores whether the data is currently being captured / transferred.
    /// </summary>
    public required bool IsCapturing { get; init; }

    /// <summary>
    /// Gets a shared_ptr boolean that is initialized to false and gets set back to false whenever a new frame starts,
    /// and gets set to true when capturing is allowed in EltadorAcessHelper.
    /// </summary>
    public required bool CapturingAllowed { get; init; }
}
