/*
 * Contract that formats an ExportId as a string.
 */
using Eltador.Cad.ExportedWorld;

namespace Eltador.WorldExport
{
    public interface IExportIdFormatter
    {
        string Format(ExportId id);
    }
}
