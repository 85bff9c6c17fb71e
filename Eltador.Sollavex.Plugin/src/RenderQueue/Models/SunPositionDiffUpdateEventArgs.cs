/*
 * Event data holding the sun position before and after a change, so handlers can react to the
 * difference.
 */
using System;
using Eltador.Cad.Views;

namespace Eltador.Sollavex.Plugin.RenderQueue.Models
{
    public class SunPositionDiffUpdateEventArgs : EventArgs
    {
        public SunPositionDiffUpdateEventArgs(SunPosition oldSunPosition, SunPosition newSunPosition)
        {
            OldSunPosition = oldSunPosition;
            NewSunPosition = newSunPosition;
        }

        public SunPosition OldSunPosition { get; }

        public SunPosition NewSunPosition { get; }
    }
}
