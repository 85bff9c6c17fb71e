/*
 * Event data carrying an engine error state and the instance it came from; ShouldCloseRenderer is
 * settable, so handlers can write a decision back.
 */
using System;

namespace Eltador.RendererApi
{
    public class RendererErrorEventArgs : EventArgs
    {
        public RendererErrorEventArgs(EngineErrorState errorState, IEltadorInstance instance)
        {
            ErrorState = errorState;
            Instance = instance;
        }

        public EngineErrorState ErrorState { get; }

        public IEltadorInstance Instance { get; }

        public bool ShouldCloseRenderer { get; set; }
    }
}
