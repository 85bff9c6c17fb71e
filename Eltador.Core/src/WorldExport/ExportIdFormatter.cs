/*
 * Formats an export id for display by returning the id's own ToString text.
 */
using Eltador.Cad.ExportedWorld;
using Eltador.IO;

namespace Eltador.WorldExport
{
    public class ExportIdFormatter : IExportIdFormatter
    {
        public string Format(ExportId id)
        {
            return id.ToString();
        }
    }
}
