namespace Eltador.Gui.Bootstrapping
{
    /// <summary>
    /// Reacts to the renderer stopping (crash window, feedback survey). Resolving it once is what subscribes it.
    /// </summary>
    public interface ICrashFeedbackHandler
    {
    }
}
