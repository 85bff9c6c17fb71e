using System;
using System.Runtime.InteropServices;
using GlmSharp;

namespace Eltador.RendererApi
{
    /// <summary>
    /// One texture slot of a material. <see cref="TextureSlotParams_Ptr"/> is its native form.
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Sequential)]
    public struct TextureSlotParams
    {
        public enum SlotSource : int
        {
            Solid,
            Diffuse,
            Mask,
            Normal,
            Reflective,
            Displacement,
            Brightness,
            FullSize,
            TiledX2,
            TiledX3,
            TiledX4,
            TiledX8,
            TiledX12
        }

        public enum WcsType : int
        {
            NONE
        }

        [MarshalAs(UnmanagedType.LPUTF8Str)]
        public string File;
        public mat3 Transformation;
        public bool IsInverted;
        public float Brightness;
        public SlotSource Source;
        public WcsType wcsType;

        /// <summary>
        /// A slot counts as defined when it names a texture file.
        /// </summary>
        public bool IsDefined => !string.IsNullOrEmpty(File);

        public static TextureSlotParams Default => new TextureSlotParams
        {
            Transformation = mat3.Identity,
            Brightness = 1.0f
        };
    }
}
