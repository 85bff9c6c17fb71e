/*
 * Turns export ids into text with the CAD debug formatter for the document in the current viewport
 * context. It falls back to the id's own ToString when there is no context or no document.
 */
using Eltador.Cad;
using Eltador.Cad.ExportedWorld;
using Eltador.WorldExport;

namespace Eltador.Proxy.Plugin
{
    public class ProxyExportIdFormatter : IExportIdFormatter
    {
        private readonly ICadDebug _debug;
        private readonly ViewportContextProvider _documentProvider;

        public ProxyExportIdFormatter(ICadDebug debug, ViewportContextProvider documentProvider)
        {
            _debug = debug;
            _documentProvider = documentProvider;
        }

        public string Format(ExportId id)
        {
            var document = _documentProvider.Context?.Document;
            if (document == null)
            {
                return id.ToString();
            }

            return _debug.FormatExportId(document, id);
        }
    }
}
