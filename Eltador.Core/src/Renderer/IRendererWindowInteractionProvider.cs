/*
 * Extends IInteractionProvider with a focus check and a window-initialized flag.
 */
using Eltador.BasicTypes;

using GlmSharp;

namespace Eltador.Renderer
{
    public interface IRendererWindowInteractionProvider
        : IInteractionProvider
    {
        bool CheckRendererHasUserFocus();

        bool IsRendererWindowInitialized { get; }
    }
}
