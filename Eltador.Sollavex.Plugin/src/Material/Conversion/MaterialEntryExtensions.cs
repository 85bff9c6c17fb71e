/*
 * Builds a MaterialEntry from an intermediate file-content material, taking the name and type from
 * Data and picking the color field according to the type.
 */
using Eltador.Materials;
using Eltador.Sollavex.Plugin.Models;

namespace Eltador.Sollavex.Plugin.Material.Conversion
{
    /// <summary>
    /// Provides methods to convert between <see cref="MaterialEntry"/> and other types.
    /// </summary>
    public static class MaterialEntryExtensions
    {
        public static MaterialEntry ConvertToMaterialEntry(this IntermediateFileContentMaterial intermediateMaterial, int id, nuint materialContentHash)
        {
            Cad.Materials.ColorSource color;
            // Water keeps its color in WaterColor rather than DiffuseColor, so the entry reads it
            // from there.
            if (intermediateMaterial.Data.Type == EltadorMaterialType.WATER)
            {
                color = intermediateMaterial.Data.WaterColor;
            }
            else
            {
                color = intermediateMaterial.Data.DiffuseColor;
            }
            return new MaterialEntry(id, materialContentHash, intermediateMaterial.Data.Name, intermediateMaterial.Data.Type.ToMaterialType(), color);
        }
    }
}
