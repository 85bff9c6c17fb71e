/*
 * Picks the material descriptions used for export and for the material editor. Stored data is read
 * first. If nothing is stored, the material is parsed from its Revit appearance. A stored material
 * with precedence is used as it is. A stored material without precedence is merged with one parsed
 * from the appearance schema asset. For export, this result is paired with the ParseGraphics
 * material, which also stands in as the main material when no appearance is found.
 */
using Autodesk.Revit.DB;

using Eltador.Cad.ExportedWorld;
using Eltador.Cad.Materials;

using Material = Autodesk.Revit.DB.Material;

namespace Eltador.Revit.Plugin.Materials.MaterialEditor
{
    public class MaterialSourceSelector : IMaterialSourceSelector
    {
        private readonly MaterialParser _materialParser;
        private readonly IMaterialStorage _materialStorage;
        private readonly AssetFinder _assetFinder;
        private readonly IMaterialCombiner _materialCombiner;

        public MaterialSourceSelector(
            MaterialParser materialParser,
            IMaterialStorage materialStorage,
            AssetFinder assetFinder,
            IMaterialCombiner materialCombiner)
        {
            _materialParser = materialParser;
            _materialStorage = materialStorage;
            _assetFinder = assetFinder;
            _materialCombiner = materialCombiner;
        }

        /// <summary>
        /// The optional node is passed through ReadAppearance to ParseAppearance and FindAsset.
        /// Editor calls pass no node at all.
        /// </summary>
        public WorldGraphMaterial GetMaterialForWorld(Material material, MaterialNode node = null)
        {
            return GetMaterialForWorld(material, ReadAppearance(material, node));
        }

        /// <summary>
        /// AlternativeMaterial is always the ParseGraphics result. When appearance is null,
        /// MainMaterial gets that same instance, so both properties point at one object.
        /// </summary>
        public WorldGraphMaterial GetMaterialForWorld(Material material, Cad.Materials.Material appearance)
        {
            var alternativeMaterial = _materialParser.ParseGraphics(material);

            return new WorldGraphMaterial
            {
                MainMaterial = appearance ?? alternativeMaterial,
                AlternativeMaterial = alternativeMaterial
            };
        }

        public Cad.Materials.Material GetMaterialForEditor(Material material)
        {
            return ReadAppearance(material);
        }

        private Cad.Materials.Material ReadAppearance(Material material, MaterialNode node = null)
        {
            var materialWithPrecedence = _materialStorage.Read(material);

            // Read returns a null Material when the appearance asset element is missing, when no
            // valid entity is stored, or when deserializing fails. Every such case falls back to
            // plain appearance parsing.
            if (materialWithPrecedence.Material == null)
            {
                return _materialParser.ParseAppearance(material, node);
            }

            if (materialWithPrecedence.HasPrecedence)
            {
                return materialWithPrecedence.Material;
            }

            var schemaAsset = _assetFinder.FindAsset(material, node);
            var parsedSchemaMaterial = _materialParser.ParseSchema(material.Document, schemaAsset);
            var materialWithPrecedenceMaterial = materialWithPrecedence.Material;

            // CombineMaterials takes the local by ref, so it may swap in a different instance.
            // That is why the local is returned, not materialWithPrecedence.Material.
            _materialCombiner.CombineMaterials(ref materialWithPrecedenceMaterial, parsedSchemaMaterial);

            return materialWithPrecedenceMaterial;
        }
    }
}
