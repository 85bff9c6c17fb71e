/*
 * Places a sound source for a given file at a point the user picks on a surface. The work runs on
 * the Revit API dispatcher: it makes the active graphical view current, has RevitUtils set a work
 * plane and pick a point with a surface offset of 2, and then passes the point and file to
 * SoundSourceHelper in the active document. A cancelled pick returns quietly, and a failed one is
 * only logged.
 */
using System;
using System.Threading.Tasks;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Eltador.Cad.Sounds;
using Eltador.Revit.Plugin.Auralization;
using Eltador.Revit.Plugin.Revit;

namespace Eltador.Revit.Plugin
{
    public class SurfaceSoundSourcePlacementStrategy : ISoundSourcePlacementStrategy
    {
        private readonly RevitApiDispatcher _apiDispatcher;
        private readonly UIApplication _application;
        private readonly ILogger _logger;
        private readonly RevitUtils _revitUtils;
        private readonly SoundSourceHelper _soundSourceHelper;

        public SurfaceSoundSourcePlacementStrategy(
            RevitApiDispatcher apiDispatcher,
            UIApplication application,
            RevitUtils revitUtils,
            SoundSourceHelper soundSourceHelper,
            ILogger logger)
        {
            _apiDispatcher = apiDispatcher;
            _application = application;
            _logger = logger;
            _revitUtils = revitUtils;
            _soundSourceHelper = soundSourceHelper;
        }

        public async Task PlaceSoundSourceAsync(string file)
        {
            await _apiDispatcher.InvokeAsync(() => PlaceOnSurface(file), DispatchSource.External);
        }

        private void PlaceOnSurface(string file)
        {
            var uiDocument = _application.ActiveUIDocument;
            // ActiveView can be a non-graphical view such as a schedule, and picking a face needs
            // a graphical one.
            uiDocument.ActiveView = uiDocument.ActiveGraphicalView;

            var result = _revitUtils.SetWorkPlaneAndPickPoint(uiDocument, surfaceOffset: 2);
            // Cancel is checked before Success, so a user escape produces no log entry.
            if (result.Canceled)
            {
                return;
            }

            if (!result.Success)
            {
                _logger.LogInformation("Cannot determine work plane for selected face location");
                return;
            }

            _soundSourceHelper.CreateSoundSource(uiDocument.Document, result.Point, null, file);
        }
    }
}
