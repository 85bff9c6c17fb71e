/*
 * Converts material parameters between the managed form and the pointer-based form exchanged with
 * Archicad. ToLocal reads native UTF-16 strings and the data block back into managed strings.
 * ToNative allocates unmanaged copies of the strings and pins the data bytes, and it registers
 * each release as an action in the caller's cleanupActions list. The native struct's pointers stay
 * valid only until the caller runs those actions, so the caller must finish with the struct first.
 * Scalar, flag and colour fields are copied unchanged in both directions.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace Eltador.Archicad.ArchicadApi
{
    public static class ArchicadMaterialParameterExtensions
    {
        /// <summary>
        /// Reads a null-terminated UTF-16 string at the pointer; a zero pointer gives null.
        /// </summary>
        public static string GetName(this MarshalableArchicadMaterialParameter parameter)
            => Marshal.PtrToStringUni(parameter.Name);

        public static string GetTextureLocation(this MarshalableArchicadMaterialParameter parameter)
            => Marshal.PtrToStringUni(parameter.TextureLocation);

        /// <summary>
        /// Strings and data are copied out of native memory, so the result stays valid after that
        /// memory is freed.
        /// </summary>
        public static ArchicadMaterialParameter ToLocal(this MarshalableArchicadMaterialParameter parameter) =>
            new ArchicadMaterialParameter
            {
                Name = parameter.GetName(),
                MType = parameter.MType,
                AmbientPc = parameter.AmbientPc,
                DiffusePc = parameter.DiffusePc,
                SpecularPc = parameter.SpecularPc,
                TranspPc = parameter.TranspPc,
                Shine = parameter.Shine,
                TranspAtt = parameter.TranspAtt,
                EmissionAtt = parameter.EmissionAtt,
                SurfaceRgb = parameter.SurfaceRgb,
                SpecularRgb = parameter.SpecularRgb,
                EmissionRgb = parameter.EmissionRgb,
                XSize = parameter.XSize,
                YSize = parameter.YSize,
                RotAng = parameter.RotAng,
                IsTransparentPattern = parameter.IsTransparentPattern,
                LocationHasExtension = parameter.LocationHasExtension,
                TextureLocation = parameter.GetTextureLocation(),
                EltadorMaterialDataContainer = parameter.EltadorMaterialDataContainer.ToLocal()
            };

        /// <summary>
        /// Adds one entry to cleanupActions for each string and one more when data is present, so a
        /// fully populated parameter adds three; the pointers in the result are valid only until
        /// those entries run.
        /// </summary>
        public static MarshalableArchicadMaterialParameter ToNative(this ArchicadMaterialParameter parameter,
            IList<System.Action> cleanupActions) =>
            new MarshalableArchicadMaterialParameter
            {
                Name = StringToIntPtr(parameter.Name, cleanupActions),
                MType = parameter.MType,
                AmbientPc = parameter.AmbientPc,
                DiffusePc = parameter.DiffusePc,
                SpecularPc = parameter.SpecularPc,
                TranspPc = parameter.TranspPc,
                Shine = parameter.Shine,
                TranspAtt = parameter.TranspAtt,
                EmissionAtt = parameter.EmissionAtt,
                SurfaceRgb = parameter.SurfaceRgb,
                SpecularRgb = parameter.SpecularRgb,
                EmissionRgb = parameter.EmissionRgb,
                XSize = parameter.XSize,
                YSize = parameter.YSize,
                RotAng = parameter.RotAng,
                IsTransparentPattern = parameter.IsTransparentPattern,
                LocationHasExtension = parameter.LocationHasExtension,
                TextureLocation = StringToIntPtr(parameter.TextureLocation, cleanupActions),
                EltadorMaterialDataContainer = parameter.EltadorMaterialDataContainer.ToNative(cleanupActions)
            };
        
        /// <summary>
        /// DataSize counts bytes, so an 8-byte native block decodes as UTF-16 into 4 characters; a
        /// zero pointer leaves Data null, which keeps HasData false on the managed side as well.
        /// </summary>
        public static EltadorMaterialDataContainer ToLocal(this MarshalableEltadorMaterialDataContainer container)
        {
            var localData = (string)null;
            if (container.HasData)
            {
                // The size is in bytes, not characters, and the cast narrows the unsigned 64-bit
                // count to int.
                var nDataBytes = (int)container.DataSize;
                var dataBytes = new byte[nDataBytes];
                // Copying into a managed array means the resulting string does not depend on the
                // native buffer's lifetime.
                Marshal.Copy(container.Data, dataBytes, 0, nDataBytes);
                localData = Encoding.Unicode.GetString(dataBytes);
            }
            
            return new EltadorMaterialDataContainer
            {
                Version = container.Version, Data = localData
            };
        }

        /// <summary>
        /// When Data is null, the result has a zero pointer and size 0, and no cleanup action is
        /// added.
        /// </summary>
        public static MarshalableEltadorMaterialDataContainer ToNative(this EltadorMaterialDataContainer container, IList<System.Action> cleanupActions)
        {
            var dataSize = (ulong)0;
            var dataHandle = System.IntPtr.Zero;
            if (container.HasData)
            {
                // Encodes without a terminator, so DataSize rather than a null character marks the
                // end; for example, "AB" becomes 4 bytes.
                var dataBytes = Encoding.Unicode.GetBytes(container.Data);
                // Pinning stops the garbage collector from moving the array while native code
                // holds its address; the registered cleanup action frees the handle.
                var handle = System.Runtime.InteropServices.GCHandle.Alloc(
                    dataBytes, System.Runtime.InteropServices.GCHandleType.Pinned);
                cleanupActions.Add(handle.Free);

                dataHandle = handle.AddrOfPinnedObject();
                dataSize = (ulong)dataBytes.Length;
            }

            return new MarshalableEltadorMaterialDataContainer
                { Version = container.Version, Data = dataHandle, DataSize = dataSize };
        }

        /// <summary>
        /// Copies the string into unmanaged memory as null-terminated UTF-16 and registers its
        /// release; the returned pointer is valid until that action runs.
        /// </summary>
        private static System.IntPtr StringToIntPtr(string input, IList<System.Action> cleanupActions)
        {
            var output = Marshal.StringToHGlobalUni(input);
            cleanupActions.Add(() => Marshal.FreeHGlobal(output));
            return output;
        }
    }
}
