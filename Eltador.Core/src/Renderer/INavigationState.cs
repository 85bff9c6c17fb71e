/*
 * Change-notifying movement mode, readable and settable, plus a read-only lock flag.
 */
using System.ComponentModel;

using Eltador.RendererApi;

namespace Eltador.Renderer
{
    public interface INavigationState
        : INotifyPropertyChanged
    {
        EltadorAPI.MovementMode ActiveMode { get; set; }

        bool IsModeLocked { get; }
    }
}
