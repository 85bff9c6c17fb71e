/*
 * Formats an export id for debugging as that id's own ToString text, whatever document is passed.
 */
using Eltador.Cad;
using Eltador.Cad.Documents;
using Eltador.Cad.ExportedWorld;

namespace Eltador.Sollavex.Plugin
{
    public class SollavexDebug : ICadDebug
    {
        public string FormatExportId(ICadDocument document, ExportId id)
        {
            return id.ToString();
        }
    }
}
