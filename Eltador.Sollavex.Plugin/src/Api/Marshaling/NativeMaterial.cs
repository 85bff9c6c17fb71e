/*
 * Moves a material with four shaders across interop. The constructor marshals each shader model
 * into its struct form, and Unmarshal rebuilds the model, handing each shader a file name hint for
 * its image.
 */
using System.Runtime.InteropServices;

namespace Eltador.Sollavex.Plugin.Api.Marshaling
{
    public readonly struct NativeMaterial
    {
        public readonly int Id;
        [MarshalAs(UnmanagedType.BStr)]
        public readonly string Name;
        /// <summary>
        /// Field order fixes the sequential layout read by marshaling, with the four shaders stored
        /// inline as structs.
        /// </summary>
        public readonly ColorShader ColorShader;
        public readonly ReflectivityShader ReflectivityShader;
        public readonly TransparencyShader TransparencyShader;
        public readonly BumpShader BumpShader;

        /// <summary>
        /// Id and Name are copied as they are, and each shader's own Marshal method produces its
        /// interop struct.
        /// </summary>
        public NativeMaterial(Models.NativeMaterial mat)
        {
            Id = mat.Id;
            Name = mat.Name;
            ColorShader = mat.ColorShader.Marshal();
            ReflectivityShader = mat.ReflectivityShader.Marshal();
            TransparencyShader = mat.TransparencyShader.Marshal();
            BumpShader = mat.BumpShader.Marshal();
        }

        /// <summary>
        /// Each shader's image is named from the material name, for example "Oak_Diffuse" or
        /// "Oak_Bump". These suffixes match the ones EltadorMaterial uses.
        /// </summary>
        public Models.NativeMaterial Unmarshal() => new()
        {
            Id = Id,
            Name = Name,
            ColorShader = ColorShader.Unmarshal($"{Name}_Diffuse"),
            ReflectivityShader = ReflectivityShader.Unmarshal($"{Name}_Roughness"),
            TransparencyShader = TransparencyShader.Unmarshal($"{Name}_Mask"),
            BumpShader = BumpShader.Unmarshal($"{Name}_Bump")
        };
    }
}
