/*
 * Change-notifying read-only availability flag.
 */
using System.ComponentModel;

namespace Eltador.Renderer
{
    public interface IRendererRayTracedSunShadowsState
        : INotifyPropertyChanged
    {
        bool IsAvailable { get; }
    }
}
