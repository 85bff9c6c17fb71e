using System;

namespace Eltador.Sollavex.Plugin.Api
{
    /// <summary>
    /// Raised when the host ends an asset placement; successful when an asset was placed during it.
    /// </summary>
    public class EndPlacementEventArgs : EventArgs
    {
        public EndPlacementEventArgs(bool isPlacementSuccessful)
        {
            IsPlacementSuccessful = isPlacementSuccessful;
        }

        public bool IsPlacementSuccessful { get; }
    }
}
