/*
 * An immutable snapshot of the rendering session's flags and related objects; a change is made by
 * creating a copy that holds the new values.
 */
using Eltador.Cad.Documents;
using Eltador.Cad.RenderingSync;

namespace Eltador.Rhino.Plugin.Rendering;

public sealed record RenderingState
{
    public bool                 IsRunning               { get; init; }
    public bool                 IsCapturing             { get; init; }
    public bool                 IsCameraSyncEnabled     { get; init; }
    public bool                 AreLiveUpdatesRequested { get; init; }
    public bool                 AreLiveUpdatesPossible  { get; init; }
    public bool                 AreLiveUpdatesEnforced  { get; init; }
    /// <summary>
    /// Enforcement overrides everything; otherwise live updates must be both possible and
    /// requested.
    /// </summary>
    public bool                 AreLiveUpdatesEnabled   => AreLiveUpdatesEnforced || (AreLiveUpdatesPossible && AreLiveUpdatesRequested);
    public ICadDocument?        RenderedDocument        { get; init; }
    public ISynchronizedLiveViewport? LiveViewport       { get; init; }
    public RhinoRenderingSession? Session { get; init; }
}
