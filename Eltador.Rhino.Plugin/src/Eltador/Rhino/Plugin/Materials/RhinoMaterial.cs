/*
 * Wraps one Rhino render material as a renderer-side material. Reads go through the material
 * parser. Writes set the diffuse colour, transparency and name. Both run on the dispatcher, like
 * every other access to Rhino objects here. The preview is built straight from the diffuse colour
 * and does not use the parser.
 */
using System;
using System.Threading.Tasks;
using Eltador.Cad.Documents;
using Eltador.Cad.Materials;
using Eltador.Rhino.Plugin.Rendering;
using Rhino.Render;

namespace Eltador.Rhino.Plugin.Materials
{
    /// <summary>
    /// A render material of a Rhino document; read through the material parser, written as its colour
    /// and transparency.
    /// </summary>
    public class RhinoMaterial : IRhinoMaterial
    {
        private readonly RhinoMaterialParser _parser;
        private readonly ICadDispatcher _dispatcher;

        public RhinoMaterial(ICadDocument document, RenderMaterial renderMaterial, RhinoMaterialParser parser, ICadDispatcher dispatcher)
        {
            Document = document;
            RenderMaterial = renderMaterial;
            _parser = parser;
            _dispatcher = dispatcher;
        }

        public ICadDocument Document { get; }

        public RenderMaterial RenderMaterial { get; }

        public Guid EltadorRenderMaterialInstanceId => RenderMaterial.Id;

        public string Name => RenderMaterial.Name;

        /// <summary>
        /// Scales each 0–255 diffuse channel into 0–1 by dividing by 255. For example, a diffuse
        /// colour of (255, 128, 0) gives (1.0, about 0.502, 0.0). A new preview is built on every
        /// read.
        /// </summary>
        public MaterialPreview Preview => new()
        {
            MaterialType = MaterialType.Default,
            Color = new GlmSharp.dvec3(RenderMaterial.DiffuseColor.R, RenderMaterial.DiffuseColor.G, RenderMaterial.DiffuseColor.B) / 255.0,
        };

        /// <summary>
        /// Parses the render material with a null second argument and keeps only the main material
        /// of the result.
        /// </summary>
        public Task<Material> ReadAsync(TextureSourceOption textureSourceOption = TextureSourceOption.Default)
            => _dispatcher.InvokeAsync(() => _parser.ParseMaterial(RenderMaterial, null).MainMaterial);

        public Task WriteAsync(Material data) => _dispatcher.InvokeAsync(() =>
        {
            // Only a default material whose albedo is an explicit colour changes colour and
            // transparency. Any other material leaves both as they are, and only the name below is
            // applied.
            if (data is DefaultMaterial { Albedo: ColorAlbedoSettings { Color: ExplicitColor color } } defaultMaterial)
            {
                GlmSharp.dvec3 c = color;
                RenderMaterial.DiffuseColor = System.Drawing.Color.FromArgb(
                    UnitConversion.ColorUnitConverter.LinearDoubleToRgbByte(c.x),
                    UnitConversion.ColorUnitConverter.LinearDoubleToRgbByte(c.y),
                    UnitConversion.ColorUnitConverter.LinearDoubleToRgbByte(c.z));
                // Rhino stores transparency, the opposite of opacity, so an opacity of 0.25
                // becomes 0.75. Any transparency that is not alpha-based writes 0, which is fully
                // opaque.
                RenderMaterial.Transparency = defaultMaterial.Transparency is AlphaTransparencySettings alpha ? 1 - alpha.Opacity : 0;
            }

            // A null name keeps the current one. So a material imported under one name is renamed
            // here if the data carries another name.
            RenderMaterial.Name = data.Name ?? RenderMaterial.Name;
            // Ends the change only after colour, transparency and name are all set, so it must
            // stay the last step.
            RenderMaterial.EndChange();
        });
    }
}
