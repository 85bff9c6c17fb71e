namespace Eltador.RendererApi
{
    /// <summary>
    /// Kind of a renderer error (<see cref="EngineErrorState"/>); the error handler receives it as
    /// its number on the command line.
    /// </summary>
    public enum ErrorStateType : int
    {
        NONE = 0
    }
}
