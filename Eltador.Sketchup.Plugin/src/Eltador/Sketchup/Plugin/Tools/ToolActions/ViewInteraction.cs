/*
 * Init-only structs that carry the view and the cursor or key data of a single input event to the
 * tool actions.
 */
using Eltador.Sketchup.SketchupApi.Sketchup;

namespace Eltador.Sketchup.Plugin.Tools.ToolActions;

public struct ViewMouseInteraction
{
    public IView View { get; init; }
    public int X { get; init; }
    public int Y { get; init; }
    public int Flags { get; init; }
}

public struct ViewKeyInteraction
{
    public IView View { get; init; }
    public Keys Key { get; init; }
    public int Repeat { get; init; }
    public int Flags { get; init; }
}
