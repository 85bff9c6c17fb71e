namespace Eltador
{
    /// <summary>
    /// The dispatcher of the CAD host's thread; calls to the CAD go through it.
    /// </summary>
    public interface ICadDispatcher : IDispatcher
    {
    }
}
