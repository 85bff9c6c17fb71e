/*
 * Declares one event carrying CameraParamsChangedEventArgs.
 */
using System;

namespace Eltador.Renderer
{
    public interface IRendererCameraObserver
    {
        event EventHandler<CameraParamsChangedEventArgs> CameraParamsChanged;
    }
}
