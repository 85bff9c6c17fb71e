/*
 * Decides whether exporting a view must also export geometry. For hosts named SketchUp or Rhino
 * the answer is always yes. For other hosts, geometry is exported when the target document differs
 * from the one currently rendered, or when a setting forces it.
 */
using Eltador.Cad.Documents;
using Eltador.EltadorSettings;
using static Eltador.EltadorSettings.Setting;
using Eltador.Renderer;

namespace Eltador.ViewManagement
{
    public class ViewExportHelper
    {
        private readonly IRendererActiveDocumentObserver _rendererActiveDocumentObserver;
        private readonly ISettingsDataProvider _settingsDataProvider;
        private readonly IHostVersionReader _hostVersionReader;

        public bool IsViewGeometryExportConfigurable => _hostVersionReader.HostName is not ("SketchUp" or "Rhino");

        public ViewExportHelper(
            IRendererActiveDocumentObserver rendererActiveDocumentObserver,
            ISettingsDataProvider settingsDataProvider,
            IHostVersionReader hostVersionReader)
        {
            _rendererActiveDocumentObserver = rendererActiveDocumentObserver;
            _settingsDataProvider = settingsDataProvider;
            _hostVersionReader = hostVersionReader;
        }

        public bool IsGeometryExportRequired(ICadDocument newRendererDocument, ICadDocument currentRendererDocument = null)
        {
            if (!IsViewGeometryExportConfigurable)
            {
                return true;
            }

            // Passing null, explicitly or by default, falls back to the observer's current Source.
            currentRendererDocument ??= _rendererActiveDocumentObserver.Source;

            bool isNewDocument = newRendererDocument != currentRendererDocument;
            bool forceGeometryExport = _settingsDataProvider.CurrentSettingsData.GetValue<ExportViewGeometryWithinSameProject, bool>();
            // For example, the same document with the setting off gives false, and a different
            // document gives true whatever the setting is.
            return isNewDocument || forceGeometryExport;
        }
    }
}
