/*
 * Places a sound source on a face picked by the user, running through the dispatcher. The active
 * view is switched to a graphical one, a work plane is set from the picked point, and the source
 * is created at that point with no level.
 */
using System;
using System.Threading.Tasks;
using Autodesk.Revit.UI;
using Eltador.Cad;
using Eltador.Cad.Sounds;
using Eltador.IO;
using Eltador.Revit.Plugin.Documents;
using Eltador.Threading;
using Autodesk.Revit.DB;
using Autodesk.Revit.Exceptions;
using OperationCanceledException = Autodesk.Revit.Exceptions.OperationCanceledException;

namespace Eltador.Revit.Plugin.Sounds
{
	public class SurfaceSoundSourcePlacementStrategy : ISoundSourcePlacementStrategy
	{
		private readonly ICadDispatcher _dispatcher;

		private readonly UIApplication _application;

		private readonly ILogger _logger;

		private readonly RevitUtils _revitUtils;

		private readonly SoundSourceHelper _soundSourceHelper;


		public SurfaceSoundSourcePlacementStrategy(
			ICadDispatcher dispatcher,
			UIApplication application,
			RevitUtils revitUtils,
			SoundSourceHelper soundSourceHelper,
			ILogger logger)
		{
			_dispatcher = dispatcher;
			_application = application;
			_logger = logger;
			_revitUtils = revitUtils;
			_soundSourceHelper = soundSourceHelper;
		}


		public async Task PlaceSoundSourceAsync(string file)
		{
			// Awaiting means the returned task finishes only after the placement has run.
			await _dispatcher.InvokeAsync(() => PlaceOnSurface(file));
		}

		private void PlaceOnSurface(string file)
		{
			var uidoc = _application.ActiveUIDocument;
			// Active view must be a graphical one
			uidoc.ActiveView = uidoc.ActiveGraphicalView;
			// Prompt user to pick point on face
			var result = _revitUtils.SetWorkPlaneAndPickPoint(uidoc, 2);
			// Cancelling the pick returns silently, and any other failure is only logged, so the
			// caller's task completes without a source being created.
			if (result.Canceled) return;
			if (!result.Success)
				_logger.LogInformation("Cannot determine work plane for selected face location");
			else
				_soundSourceHelper.CreateSoundSource(uidoc.Document, result.Point,
				                                     null, file);
		}
	}
}
