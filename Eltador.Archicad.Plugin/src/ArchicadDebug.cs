/*
 * Formats an export id for debug output as its ToString text; the document argument is ignored.
 */
using Eltador.Cad;
using Eltador.Cad.Documents;
using Eltador.Cad.ExportedWorld;

namespace Eltador.Archicad.Plugin
{
    public class ArchicadDebug : ICadDebug
    {
        #region ICadDebug

        public string FormatExportId(ICadDocument document, ExportId id) => id.ToString();

        #endregion
    }
}
