using System;

namespace Eltador.Archicad.ArchicadApi
{
    /// <summary>
    /// Local data container which will be marshaled to/from Archicad
    /// </summary>
    public struct EltadorMaterialDataContainer
    {
        public short Version;
        public string Data;

        /// <summary>
        /// Null means no data; an empty string counts as data.
        /// </summary>
        public bool HasData => Data != null;
    }
}
