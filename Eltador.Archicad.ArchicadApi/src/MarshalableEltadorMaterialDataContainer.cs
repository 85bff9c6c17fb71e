/*
 * Native form of the extra material data: a version, a pointer to UTF-16 bytes and their byte
 * count.
 */
using System;

namespace Eltador.Archicad.ArchicadApi
{
    [Serializable]
    public struct MarshalableEltadorMaterialDataContainer
    {
        public short Version;
        public IntPtr Data;
        public ulong DataSize;

        public bool HasData => Data != IntPtr.Zero;
    }
}
