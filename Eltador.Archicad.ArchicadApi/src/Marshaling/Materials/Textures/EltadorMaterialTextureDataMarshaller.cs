/*
 * Follows the material marshaller's pattern for the four-slot texture set. Default mode converts
 * native data with ToLocal and rejects the reverse direction, while inbound parameters use the
 * stateful ManagedToNative. ToUnmanaged converts each of the four TextureData entries, handing one
 * shared cleanup list to every path string, and Free runs every collected cleanup action once the
 * native call is done.
 */
using System.Runtime.InteropServices.Marshalling;
using Eltador.Archicad.ArchicadApi.Marshaling;
using Eltador.Archicad.ArchicadApi.Materials;

namespace Eltador.Archicad.ArchicadApi.Marshaling.Materials.Textures;

[CustomMarshaller(typeof(Archicad.ArchicadApi.Materials.Textures.EltadorMaterialTextureData), MarshalMode.Default, typeof(NativeToManaged))]
[CustomMarshaller(typeof(Archicad.ArchicadApi.Materials.Textures.EltadorMaterialTextureData), MarshalMode.ManagedToUnmanagedIn, typeof(ManagedToNative))]
public static class EltadorMaterialTextureDataMarshaller
{
    public static class NativeToManaged
    {
        public static Archicad.ArchicadApi.Materials.Textures.EltadorMaterialTextureData ConvertToManaged(EltadorMaterialTextureData unmanaged) => unmanaged.ToLocal();

        public static EltadorMaterialTextureData ConvertToUnmanaged(Archicad.ArchicadApi.Materials.Textures.EltadorMaterialTextureData managed) => throw new NotSupportedException();
    }

    public struct ManagedToNative
    {
        private readonly List<Action> _cleanupActions;

        private Archicad.ArchicadApi.Materials.Textures.EltadorMaterialTextureData? _managed;

        public ManagedToNative()
        {
            _managed = null;
            _cleanupActions = new List<Action>();
        }

        public void FromManaged(Archicad.ArchicadApi.Materials.Textures.EltadorMaterialTextureData managed)
        {
          _managed = managed;
        }

        /// <summary>
        /// FromManaged must run first. The list passed to ToNative is the same one Free walks, so
        /// everything registered for this instance is handled by that single Free.
        /// </summary>
        public EltadorMaterialTextureData ToUnmanaged() => _managed!.ToNative(_cleanupActions);

        public void Free()
        {
            foreach (var cleanupAction in _cleanupActions)
            {
                cleanupAction();
            }
        }
    }
}
