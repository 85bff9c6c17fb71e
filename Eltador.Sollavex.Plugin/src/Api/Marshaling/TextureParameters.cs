/*
 * Flattens optional texture parameters into a struct the host can read, with HasValue standing in
 * for null, and rebuilds the model object on the way back.
 */
using System.Runtime.InteropServices;
using GlmSharp;

namespace Eltador.Sollavex.Plugin.Api.Marshaling
{
    /// <summary>
    /// Texture parameters as passed to and from native code; HasValue false stands for none.
    /// </summary>
    public readonly struct TextureParameters
    {
        /// <summary>
        /// Each bool is marshaled as a one-byte value (I1), not as the default four-byte Win32
        /// BOOL, so the struct layout holds a single byte for it.
        /// </summary>
        [MarshalAs(UnmanagedType.I1)]
        public readonly bool HasValue;
        [MarshalAs(UnmanagedType.I1)]
        public readonly bool IsInverted;
        public readonly double Brightness;
        [MarshalAs(UnmanagedType.I1)]
        public readonly bool UseExplicitTransformation;
        public readonly dmat3 Transformation;

        public TextureParameters(Models.TextureParameters parameters)
        {
            // A null model still gives a complete struct: HasValue is false and the other fields
            // take neutral values, brightness 1.0 and the identity transformation.
            HasValue = parameters != null;
            IsInverted = parameters?.IsInverted ?? false;
            Brightness = parameters?.Brightness ?? 1.0;
            UseExplicitTransformation = parameters?.UseExplicitTransformation ?? false;
            Transformation = parameters?.Transformation ?? dmat3.Identity;
        }

        public Models.TextureParameters Unmarshal()
        {
            // When HasValue is false, the other fields are ignored and null comes back, so a null
            // model survives a round trip.
            if (!HasValue)
            {
                return null;
            }

            return new Models.TextureParameters
            {
                IsInverted = IsInverted,
                Brightness = Brightness,
                UseExplicitTransformation = UseExplicitTransformation,
                Transformation = Transformation
            };
        }
    }
}
