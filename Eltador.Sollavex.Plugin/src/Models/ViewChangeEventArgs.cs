using System;

namespace Eltador.Sollavex.Plugin.Models
{
    /// <summary>
    /// Raised when the host's view list changed, with all views as they are now.
    /// </summary>
    public class ViewChangeEventArgs : EventArgs
    {
        public ViewChangeEventArgs(ViewEntry[] views)
        {
            Views = views;
        }

        public ViewEntry[] Views { get; }
    }
}
