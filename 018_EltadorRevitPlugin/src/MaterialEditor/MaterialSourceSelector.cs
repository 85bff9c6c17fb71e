/*
 * Builds the material pair that goes into the exported world from a Revit material, using the
 * injected MaterialParser for both appearance and graphics data. The overload taking a node parses
 * the appearance and passes it to the overload taking an appearance, which decides which parsed
 * result is main and which is alternative.
 */
using System;
using Autodesk.Revit.DB;
using Eltador.Cad.ExportedWorld;
using Eltador.Cad.Materials;
using Eltador.Revit.Plugin.Export;
using Material = Eltador.Cad.Materials.Material;
using RevitDbMaterial = Autodesk.Revit.DB.Material;

namespace Eltador.Revit.Plugin.MaterialEditor
{
    public class MaterialSourceSelector : IMaterialSourceSelector
    {
        private readonly MaterialParser _materialParser;

        public MaterialSourceSelector(MaterialParser materialParser)
        {
            this._materialParser = materialParser;
        }

        /// <summary>
        /// The node is optional and is only forwarded to ParseAppearance.
        /// </summary>
        public WorldGraphMaterial GetMaterialForWorld(RevitDbMaterial material, MaterialNode node = null)
        {
            var appearance = this._materialParser.ParseAppearance(material, node);
            return GetMaterialForWorld(material, appearance);
        }

        public WorldGraphMaterial GetMaterialForWorld(RevitDbMaterial material, Material appearance)
        {
            var graphics = this._materialParser.ParseGraphics(material);

            // With no appearance, the graphics result becomes MainMaterial and AlternativeMaterial
            // is left null.
            if (appearance is null)
            {
                (appearance, graphics) = (graphics, null);
            }

            return new WorldGraphMaterial
            {
                MainMaterial = appearance,
                AlternativeMaterial = graphics
            };
        }

        public Material GetMaterialForEditor(RevitDbMaterial material)
        {
            throw new NotSupportedException();
        }
    }
}
