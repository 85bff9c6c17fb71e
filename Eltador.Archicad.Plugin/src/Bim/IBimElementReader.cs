/*
 * Contract for reading a document's BIM elements from an exported world tree and its flat-world
 * context.
 */
using Eltador.Cad.Bim;
using Eltador.Cad.Documents;
using Eltador.Cad.ExportedWorld;
using Eltador.Cad.FlatWorld;

namespace Eltador.Archicad.Plugin.Bim;

public interface IBimElementReader
{
    IBimElement[] GetBimElements(
        ExportedModelInstance worldTree,
        ICadDocument document,
        FlatWorldContext worldContext);
}
