/*
 * Event data holding the camera before and after a change, so handlers can compare the two.
 */
using System;

namespace Eltador.Sollavex.Plugin.RenderQueue.Models
{
    public class CameraDiffUpdateEventArgs : EventArgs
    {
        public CameraDiffUpdateEventArgs(Cad.Views.Camera oldCamera, Cad.Views.Camera newCamera)
        {
            OldCamera = oldCamera;
            NewCamera = newCamera;
        }

        public Cad.Views.Camera OldCamera { get; }

        public Cad.Views.Camera NewCamera { get; }
    }
}
