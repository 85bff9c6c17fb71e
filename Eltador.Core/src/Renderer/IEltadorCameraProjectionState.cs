/*
 * Change-notifying projection state: three mode flags, plus a setter and a getter that both use
 * ProjectionModes.
 */
using System.ComponentModel;

using Eltador.BasicTypes;

namespace Eltador.Renderer
{
    public interface IEltadorCameraProjectionState
        : INotifyPropertyChanged
    {
        bool IsInOrthographicMode { get; }

        bool IsInTwoPointMode { get; }

        bool IsInPerspectiveMode { get; }

        void SetToProjectionMode(ProjectionModes projectionMode);

        ProjectionModes GetProjectionMode();
    }
}
