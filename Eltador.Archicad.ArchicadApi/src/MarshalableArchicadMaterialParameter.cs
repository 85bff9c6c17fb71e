/*
 * Mirrors the material parameter as a plain struct passed to Archicad. Strings become pointers to
 * unmanaged UTF-16 text, and the data container holds a raw pointer plus a byte count. The two
 * flags are stored as single bytes behind bool properties, so each occupies exactly one byte.
 * Field order and types set the struct's memory layout, so reordering them changes what native
 * code reads.
 */
using System;

namespace Eltador.Archicad.ArchicadApi
{
    [Serializable]
    public struct MarshalableArchicadMaterialParameter
    {
        public IntPtr Name;
        public API_MaterTypeID MType;

        public double AmbientPc;
        public double DiffusePc;
        public double SpecularPc;
        public double TranspPc;
        public double Shine;
        public double TranspAtt;
        public double EmissionAtt;

        // ApiRgbColor
        public ApiRgbColor SurfaceRgb;
        public ApiRgbColor SpecularRgb;
        public ApiRgbColor EmissionRgb;

        // for texture
        public double XSize;
        public double YSize;
        public double RotAng;

        // Marshaling of bool does not work
        private byte IsTransparentPatternByte; // GS_OFF or GS_ON

        /// <summary>
        /// Any non-zero byte reads as true, and writing stores exactly 1 or 0.
        /// </summary>
        public bool IsTransparentPattern
        {
            set => IsTransparentPatternByte = (value ? (byte)1 : (byte)0);
            get => IsTransparentPatternByte != 0;
        }

        // Marshaling of bool does not work
        private byte LocationHasExtensionByte; // GS_OFF or GS_ON

        public bool LocationHasExtension
        {
            set => LocationHasExtensionByte = (value ? (byte)1 : (byte)0);
            get => LocationHasExtensionByte != 0;
        }

        /// <summary>
        /// ToNative fills this from unmanaged memory that is released through the caller's cleanup
        /// actions.
        /// </summary>
        public IntPtr TextureLocation;

        public MarshalableEltadorMaterialDataContainer EltadorMaterialDataContainer;
    }
}
