namespace Eltador.Core.Gui.Renderer
{
    /// <summary>
    /// A renderer-side state object with change notification; the core's
    /// <see cref="Eltador.ObservableObject" /> under the name the renderer GUI uses.
    /// </summary>
    public class ObservableNode : ObservableObject
    {
    }
}
