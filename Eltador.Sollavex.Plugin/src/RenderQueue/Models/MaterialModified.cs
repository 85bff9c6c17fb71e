using GlmSharp;
using Eltador.Sollavex.Plugin.Models;

namespace Eltador.Sollavex.Plugin.RenderQueue.Models
{
    /// <summary>
    /// Sollavex material modification.
    /// </summary>
    /// <param name="Id">Material id.</param>
    /// <param name="Color">Color.</param>
    /// <param name="Diffuse">Diffuse <see cref="BitmapTexture"/>.</param>
    /// <param name="Mask">Mask <see cref="BitmapTexture"/>.</param>
    /// <param name="Bump">Bump <see cref="BitmapTexture"/>.</param>
    /// <param name="BumpAmplitude">Bump amplitude.</param>
    /// <param name="Reflection">Reflection <see cref="BitmapTexture"/>.</param>
    /// <param name="ReflectionAmplitude">Reflection amplitude.</param>
    /// <param name="ReflectionRoughness">Reflection roughness.</param>
    public record MaterialModified(VgsId Id, dvec4 Color, BitmapTexture Diffuse, BitmapTexture Mask, BitmapTexture Bump, double BumpAmplitude, BitmapTexture Reflection, double ReflectionAmplitude, double ReflectionRoughness);
}
