/*
 * Registers two marshallers for the managed material type. In default mode, native data is
 * converted with ToLocal and the reverse direction throws. For parameters passed into native code,
 * a stateful ManagedToNative is used instead. Generated code calls FromManaged to keep the value,
 * then ToUnmanaged to build the native struct, then Free after the call to run every cleanup
 * action collected while ToNative ran.
 */
using System.Runtime.InteropServices.Marshalling;
using Eltador.Archicad.ArchicadApi.Marshaling;
using Eltador.Archicad.ArchicadApi.Marshaling.Materials.Textures;
using Eltador.Archicad.ArchicadApi.Materials;

namespace Eltador.Archicad.ArchicadApi.Marshaling.Materials;

[CustomMarshaller(typeof(Archicad.ArchicadApi.Materials.ArchicadMaterialData), MarshalMode.Default, typeof(NativeToManaged))]
[CustomMarshaller(typeof(Archicad.ArchicadApi.Materials.ArchicadMaterialData), MarshalMode.ManagedToUnmanagedIn, typeof(ManagedToNative))]
public static class ArchicadMaterialDataMarshaller
{
    public static class NativeToManaged
    {
        public static Archicad.ArchicadApi.Materials.ArchicadMaterialData ConvertToManaged(ArchicadMaterialData unmanaged) => unmanaged.ToLocal();

        public static ArchicadMaterialData ConvertToUnmanaged(Archicad.ArchicadApi.Materials.ArchicadMaterialData managed) => throw new NotSupportedException();
    }

    public struct ManagedToNative
    {
        private readonly List<Action> _cleanupActions;

        private Archicad.ArchicadApi.Materials.ArchicadMaterialData? _managed;

        public ManagedToNative()
        {
            _managed = null;
            _cleanupActions = new List<Action>();
        }

        public void FromManaged(Archicad.ArchicadApi.Materials.ArchicadMaterialData managed)
        {
            _managed = managed;
        }

        /// <summary>
        /// FromManaged must have run first; otherwise _managed is null.
        /// </summary>
        public ArchicadMaterialData ToUnmanaged() => _managed!.ToNative(_cleanupActions);

        public void Free()
        {
            foreach (var cleanupAction in _cleanupActions)
            {
                cleanupAction();
            }
        }
    }
}
