namespace Eltador
{
    /// <summary>
    /// The dispatcher of the thread that owns the renderer and its UI; calls to the renderer go through it.
    /// </summary>
    public interface IEltadorUiDispatcher : IDispatcher
    {
    }
}
