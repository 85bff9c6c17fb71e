using Eltador.Cad.Documents;
using Eltador.Cad.ExportedWorld;

namespace Eltador.Cad;

/// <summary>
/// Debugging help of the CAD: tells which CAD element an exported id stands for.
/// </summary>
public interface ICadDebug
{
    string FormatExportId(ICadDocument document, ExportId id);
}
