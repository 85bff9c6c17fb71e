/*
 * Each host reflectivity shader turns itself into the marshaling ReflectivityShader through
 * Marshal. It passes its type and, as named arguments, only the values that type uses; arguments
 * left out take the constructor's defaults.
 */
using Eltador.Sollavex.Plugin.Api.Marshaling;

namespace Eltador.Sollavex.Plugin.Models
{
    // The host's reflectivity shaders. Anisotropic shaders of older host versions come without a
    // roughness; they travel as Anisotropic with a negative roughness.

    public class NoneReflectivityShader : IReflectivityShader
    {
        /// <summary>
        /// None and Unsupported carry no values, only their type.
        /// </summary>
        public ReflectivityShader Marshal() => new(ReflectivityShaderType.None);
    }

    public class UnsupportedReflectivityShader : IReflectivityShader
    {
        public ReflectivityShader Marshal() => new(ReflectivityShaderType.Unsupported);
    }

    public class ImageReflectivityShader : IReflectivityShader
    {
        public double Reflection { get; set; }
        public double Blurriness { get; set; }
        /// <summary>
        /// Nullable; it is wrapped in RawFileContentImage as it is, null included.
        /// </summary>
        public FileContentTexture? Image { get; set; }

        public ReflectivityShader Marshal() =>
            new(ReflectivityShaderType.Image, reflection: Reflection, blurriness: Blurriness, image: new RawFileContentImage(Image));
    }

    public class GlowReflectivityShader : IReflectivityShader
    {
        public double Brightness { get; set; }

        public ReflectivityShader Marshal() => new(ReflectivityShaderType.Glow, brightness: Brightness);
    }

    public class MirrorReflectivityShader : IReflectivityShader
    {
        public double Reflection { get; set; }
        public double Blurriness { get; set; }

        public ReflectivityShader Marshal() => new(ReflectivityShaderType.Mirror, reflection: Reflection, blurriness: Blurriness);
    }

    public class FresnelReflectivityShader : IReflectivityShader
    {
        public double Blurriness { get; set; }

        public ReflectivityShader Marshal() => new(ReflectivityShaderType.Fresnel, blurriness: Blurriness);
    }

    public class PlasticReflectivityShader : IReflectivityShader
    {
        public double Reflection { get; set; }
        public double Blurriness { get; set; }
        public double Roughness { get; set; }

        public ReflectivityShader Marshal() =>
            new(ReflectivityShaderType.Plastic, reflection: Reflection, blurriness: Blurriness, roughness: Roughness);
    }

    public class AnisotropicReflectivityShader : IReflectivityShader
    {
        public double Reflection { get; set; }
        public double Roughness { get; set; }

        /// <summary>
        /// Marshals to the same type as LegacyAnisotropicReflectivityShader but sends its own
        /// roughness and no blurriness. A receiver tells the two apart only by the sign of the
        /// roughness.
        /// </summary>
        public ReflectivityShader Marshal() => new(ReflectivityShaderType.Anisotropic, reflection: Reflection, roughness: Roughness);
    }

    public class LegacyAnisotropicReflectivityShader : IReflectivityShader
    {
        public double Reflection { get; set; }
        public double Blurriness { get; set; }

        public ReflectivityShader Marshal() =>
            new(ReflectivityShaderType.Anisotropic, reflection: Reflection, blurriness: Blurriness, roughness: -1.0);
    }
}
