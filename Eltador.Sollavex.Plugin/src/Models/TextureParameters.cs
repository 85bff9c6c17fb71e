using Eltador.Cad.Materials;
using GlmSharp;

namespace Eltador.Sollavex.Plugin.Models
{
    /// <summary>
    /// How a material texture is applied: inversion, brightness and an optional explicit UV
    /// transformation. Default and DefaultInverted give a new instance each time, so callers may
    /// change it.
    /// </summary>
    public class TextureParameters
    {
        public bool IsInverted { get; set; }

        public double Brightness { get; set; } = 1.0;

        public bool UseExplicitTransformation { get; set; }

        public ExplicitTransformation Transformation { get; set; } = dmat3.Identity;

        public static TextureParameters Default => new TextureParameters();

        public static TextureParameters DefaultInverted => new TextureParameters { IsInverted = true };
    }
}
