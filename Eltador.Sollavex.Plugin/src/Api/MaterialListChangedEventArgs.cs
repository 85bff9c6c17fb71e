using System;
using Eltador.Sollavex.Plugin.Models;

namespace Eltador.Sollavex.Plugin.Api
{
    /// <summary>
    /// Raised when the host's material list or a material's content changed, with all entries
    /// as they are now.
    /// </summary>
    public class MaterialListChangedEventArgs : EventArgs
    {
        public MaterialListChangedEventArgs(MaterialEntry[] materials)
        {
            Materials = materials;
        }

        public MaterialEntry[] Materials { get; }
    }
}
