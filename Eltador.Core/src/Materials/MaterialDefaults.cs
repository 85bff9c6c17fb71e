using System.Windows.Media;

namespace Eltador.Materials
{
    /// <summary>
    /// Default values of a new material, as the renderer's default material
    /// (<see cref="RendererApi.MaterialParameter.Default"/>) has them; colors are sRGB.
    /// </summary>
    public static class MaterialDefaults
    {
        public const float Metallic = 0.0f;

        public const float Specular = 0.5f;

        public const float Roughness = 0.9f;

        public const float Opacity = 1.0f;

        public static readonly Color DiffuseColor = Colors.White;

        public static readonly Color AlbedoColor = Colors.White;

        public static readonly Color TintColor = Colors.White;

        public static readonly Color EmissiveColor = Colors.Black;

        public static readonly Color WaterColor = Colors.White;
    }
}
