/*
 * Pairs an Archicad material identifier with the Material parsed for it, which is set after
 * construction. The static helpers turn a job into its export id, built from the identifier's
 * name, and into a WorldGraphMaterial holding that material.
 */
using Eltador.Cad.ExportedWorld;
using Eltador.Cad.Materials;

namespace Eltador.Archicad.Plugin.Materials
{
    public class ParsingJob
    {
        public ParsingJob(ArchicadMaterial.Identifier id)
        {
            Identifier = id;
        }
        
        public ArchicadMaterial.Identifier Identifier { get; }
        
        public Material Material { get; set; }

        public static ExportId GetExportId(ParsingJob entry)
        {
            return ArchicadMaterial.Identifier.CreateExportId(entry.Identifier.Name);
        }

        public static WorldGraphMaterial GetMaterial(ParsingJob entry)
        {
            return new WorldGraphMaterial { MainMaterial = entry.Material };
        }
    }
}
