using System;

using Eltador.Cad;
using Eltador.Cad.Sounds;

namespace Eltador.Sollavex.Plugin
{
    // Sound and auralization settings are not supported in Sollavex,
    // so we only need to implement the interface members but never trigger any events.
    public class SollavexSound : ICadSound
    {
        /// <summary>
        /// Declared to satisfy ICadSound; this class never raises it.
        /// </summary>
        public event EventHandler<SoundSourcePlacementRequestedEventArgs>? SoundSourcePlacementRequested;

        // IsAuralizationSupported is always false because Sollavex does not support sound (or storing it).
        public bool IsAuralizationSupported => false;
    }
}
