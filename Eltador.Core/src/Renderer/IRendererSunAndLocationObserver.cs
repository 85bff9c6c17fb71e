/*
 * Declares one event carrying DateParamsChangedEventArgs.
 */
using System;

namespace Eltador.Renderer
{
    public interface IRendererSunAndLocationObserver
    {
        event EventHandler<DateParamsChangedEventArgs> DateParamsChanged;
    }
}
