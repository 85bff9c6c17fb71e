/*
 * Works per error type and message pair: it checks whether the pair is ignored, or marks it as
 * always ignored.
 */
using Eltador.RendererApi;

namespace Eltador.Renderer
{
    public interface IErrorHandlerConfiguration
    {
        bool IsIgnored(ErrorStateType error, string message);

        void AlwaysIgnore(ErrorStateType error, string message);
    }
}
