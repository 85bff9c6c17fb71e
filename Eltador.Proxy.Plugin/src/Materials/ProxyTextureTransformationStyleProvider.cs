using System;
using Eltador.Cad.Materials;
using Eltador.Gui.Materials.Textures;

namespace Eltador.Proxy.Plugin.Materials
{
    /// <summary>
    /// Provides the texture transformation style from the CAD material unit, read once at
    /// construction.
    /// </summary>
    public class ProxyTextureTransformationStyleProvider : ITextureTransformationStyleProvider
    {
        public ProxyTextureTransformationStyleProvider(ICadMaterials materials)
        {
            TransformationStyle = Convert(materials.TextureTransformationUnit);
        }

        public Eltador.Gui.Materials.Textures.TransformationStyle TransformationStyle { get; }

        /// <summary>
        /// Only meters and factors are mapped; any other unit throws, so construction fails
        /// instead of showing sizes in the wrong unit.
        /// </summary>
        private static Eltador.Gui.Materials.Textures.TransformationStyle Convert(TextureTransformationUnit textureTransformationUnit) =>
            textureTransformationUnit switch
            {
                TextureTransformationUnit.Meter => Eltador.Gui.Materials.Textures.TransformationStyle.Metric,
                TextureTransformationUnit.Factor => Eltador.Gui.Materials.Textures.TransformationStyle.Factor,
                _ => throw new ArgumentOutOfRangeException(nameof(textureTransformationUnit), textureTransformationUnit, null)
            };
    }
}
