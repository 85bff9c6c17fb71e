/*
 * Carries one reflectivity shader across the native boundary as a flat struct. The struct has a
 * slot for every parameter any reflectivity type uses, and it turns back into the matching model
 * shader. The constructor fills only the slots the caller passes and leaves the rest at zero.
 * Unmarshal reads back only the slots that belong to Type, so values left in other slots are
 * ignored.
 */
using Eltador.Sollavex.Plugin.Models;

namespace Eltador.Sollavex.Plugin.Api.Marshaling
{
    /// <summary>
    /// A host reflectivity shader as passed to and from native code; only the fields of its type
    /// are meaningful.
    /// </summary>
    public readonly struct ReflectivityShader
    {
        public readonly ReflectivityShaderType Type;
        public readonly double Reflection;
        public readonly double Blurriness;
        public readonly double Roughness;
        public readonly double Brightness;
        public readonly RawFileContentImage Image;

        public ReflectivityShader(
            ReflectivityShaderType type,
            double reflection = 0.0,
            double blurriness = 0.0,
            double roughness = 0.0,
            double brightness = 0.0,
            RawFileContentImage image = default)
        {
            Type = type;
            Reflection = reflection;
            Blurriness = blurriness;
            Roughness = roughness;
            Brightness = brightness;
            Image = image;
        }

        /// <summary>
        /// The file name hint goes only to the image's own Unmarshal, so only the Image type makes
        /// use of it.
        /// </summary>
        public IReflectivityShader Unmarshal(string fileNameHint)
        {
            switch (Type)
            {
                case ReflectivityShaderType.None:
                    return new NoneReflectivityShader();
                case ReflectivityShaderType.Image:
                    return new ImageReflectivityShader { Reflection = Reflection, Blurriness = Blurriness, Image = Image.Unmarshal(fileNameHint) };
                case ReflectivityShaderType.Glow:
                    return new GlowReflectivityShader { Brightness = Brightness };
                case ReflectivityShaderType.Mirror:
                    return new MirrorReflectivityShader { Reflection = Reflection, Blurriness = Blurriness };
                case ReflectivityShaderType.Fresnel:
                    return new FresnelReflectivityShader { Blurriness = Blurriness };
                case ReflectivityShaderType.Plastic:
                    return new PlasticReflectivityShader { Reflection = Reflection, Blurriness = Blurriness, Roughness = Roughness };
                // Arm order matters here, because this guarded Anisotropic case must come before
                // the unguarded one. A negative Roughness such as -1 gives the legacy shader with
                // reflection and blurriness. Zero or above, such as 0.3, falls through to the next
                // arm, which keeps reflection and roughness instead.
                case ReflectivityShaderType.Anisotropic when Roughness < 0:
                    return new LegacyAnisotropicReflectivityShader { Reflection = Reflection, Blurriness = Blurriness };
                case ReflectivityShaderType.Anisotropic:
                    return new AnisotropicReflectivityShader { Reflection = Reflection, Roughness = Roughness };
                // Any Type value outside the listed cases, including a number the enum does not
                // name, yields the unsupported shader instead of throwing.
                default: //UnsupportedReflectivityShader
                    return new UnsupportedReflectivityShader();
            }
        }
    }
}
