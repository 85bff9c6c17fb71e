/*
 * Builds the world-export material pair for a Revit material: the parsed appearance becomes the
 * main material and the parsed graphics become the alternative, and graphics are used for both
 * when no appearance is available.
 */
using Autodesk.Revit.DB;
using Eltador.Capsule.Actions;
using Eltador.Cad.ExportedWorld;

namespace Eltador.Revit.Plugin.Materials.MaterialEditor;

public class MaterialSourceSelector : IMaterialSourceSelector
{
    private readonly MaterialParser _materialParser;

    public MaterialSourceSelector(MaterialParser materialParser)
    {
        _materialParser = materialParser;
    }

    public WorldGraphMaterial GetMaterialForWorld(Material material, MaterialNode node = null)
    {
        return GetMaterialForWorld(material, _materialParser.ParseAppearance(material, node));
    }

    public WorldGraphMaterial GetMaterialForWorld(Material material, Eltador.Cad.Materials.Material appearance)
    {
        var graphics = _materialParser.ParseGraphics(material);
        // A null appearance is replaced by the graphics material, so MainMaterial and
        // AlternativeMaterial then refer to the same object.
        appearance ??= graphics;

        return new WorldGraphMaterial
        {
            MainMaterial = appearance,
            AlternativeMaterial = graphics
        };
    }

    public Eltador.Cad.Materials.Material GetMaterialForEditor(Material material)
    {
        throw new System.NotSupportedException();
    }
}
