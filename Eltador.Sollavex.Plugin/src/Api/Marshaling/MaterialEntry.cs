/*
 * Interop entry for a material: an id, a content hash, a BStr name, a colour shader and an
 * optional attached EltadorMaterial.
 */
namespace Eltador.Sollavex.Plugin.Api.Marshaling
{
    public readonly struct MaterialEntry
    {
        public readonly int Id;
        public readonly nuint ContentHash;
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
        public readonly string Name;
        public readonly ColorShader ColorShader;
        public readonly EltadorMaterial Attached;
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.I1)]
        public readonly bool HasAttached;

        /// <summary>
        /// Only the id and name are set; the hash, shader and attachment are default, and
        /// HasAttached is false, so the flag marks Attached as absent.
        /// </summary>
        public MaterialEntry(int id, string name)
        {
            Id = id;
            ContentHash = default;
            Name = name;
            ColorShader = default;
            Attached = default;
            HasAttached = false;
        }
    }
}
