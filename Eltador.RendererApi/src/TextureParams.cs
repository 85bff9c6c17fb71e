/*
 * Groups the four texture slots of a material in a sequential struct. Default fills every slot
 * with TextureSlotParams.Default.
 */
using System;
using System.Runtime.InteropServices;

namespace Eltador.RendererApi
{
    /// <summary>
    /// The texture slots of a material. <see cref="TextureParams_Ptr"/> is its native form.
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Sequential)]
    public struct TextureParams
    {
        public TextureSlotParams DiffuseTexture;
        public TextureSlotParams BumpTexture;
        public TextureSlotParams RoughnessTexture;
        public TextureSlotParams MaskTexture;

        /// <summary>
        /// Use this rather than default(TextureParams), which leaves each slot at its zeroed value.
        /// A fresh struct is built on every read.
        /// </summary>
        public static TextureParams Default => new TextureParams
        {
            DiffuseTexture = TextureSlotParams.Default,
            BumpTexture = TextureSlotParams.Default,
            RoughnessTexture = TextureSlotParams.Default,
            MaskTexture = TextureSlotParams.Default
        };
    }
}
