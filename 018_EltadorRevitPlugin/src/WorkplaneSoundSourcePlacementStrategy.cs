/*
 * Places a sound source at a point the user picks in Revit. PlaceSoundSourceAsync hands the work
 * to RevitApiDispatcher as an external dispatch and awaits it. PlaceOnWorkplane switches to the
 * active graphical view, asks for a point, and passes the document, the point, that view's level
 * and the file to SoundSourceHelper.
 */
using System;
using System.Threading.Tasks;
using Autodesk.Revit.DB;
using Autodesk.Revit.Exceptions;
using Eltador.Cad.Sounds;
using Eltador.Revit.Plugin.Auralization;
using Eltador.Revit.Plugin.Revit;
using AutodeskInvalidOperationException = Autodesk.Revit.Exceptions.InvalidOperationException;
using AutodeskOperationCanceledException = Autodesk.Revit.Exceptions.OperationCanceledException;

namespace Eltador.Revit.Plugin
{
    public class WorkplaneSoundSourcePlacementStrategy : ISoundSourcePlacementStrategy
    {
        private readonly RevitApiDispatcher _apiDispatcher;
        private readonly Autodesk.Revit.UI.UIApplication _application;
        private readonly SoundSourceHelper _soundSourceHelper;

        public WorkplaneSoundSourcePlacementStrategy(RevitApiDispatcher apiDispatcher, Autodesk.Revit.UI.UIApplication application, SoundSourceHelper soundSourceHelper)
        {
            _apiDispatcher = apiDispatcher;
            _application = application;
            _soundSourceHelper = soundSourceHelper;
        }

        public async Task PlaceSoundSourceAsync(string file)
        {
            // Cancelling the pick ends this call normally, because PlaceOnWorkplane swallows the
            // cancellation.
            await _apiDispatcher.InvokeAsync(() => PlaceOnWorkplane(file), DispatchSource.External);
        }

        private void PlaceOnWorkplane(string file)
        {
            try
            {
                var uiDocument = _application.ActiveUIDocument;
                // The level passed on below is read from this same switched view.
                uiDocument.ActiveView = uiDocument.ActiveGraphicalView;
                XYZ position = uiDocument.Selection.PickPoint(Localization.Revit.Commands_PlaceSound_HelpText);

                var activeViewLevel = uiDocument.ActiveView.GenLevel;
                _soundSourceHelper.CreateSoundSource(uiDocument.Document, position, activeViewLevel, file);
            }
            catch (AutodeskOperationCanceledException)
            {
                // Ignore cancel operation
            }
            catch (AutodeskInvalidOperationException exception)
            {
                // The rethrown message is the class name followed by the localized text, with the
                // Revit exception kept as the inner exception. Other exception types propagate
                // unchanged.
                throw new Exception(nameof(WorkplaneSoundSourcePlacementStrategy) + Localization.Revit.Commands_PlaceSound_NoWorkPlane_Body, exception);
            }
        }
    }
}
