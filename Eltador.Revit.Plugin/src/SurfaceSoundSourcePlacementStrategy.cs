/*
 * Places a sound source on a surface the user picks in the active Revit view. The request is
 * marshalled through the dispatcher. The active graphical view is made current, then a work plane
 * is set and a point picked. A cancelled pick returns quietly, a failed one only logs, and only a
 * successful pick creates the sound source at the picked point.
 */
using System.Threading.Tasks;
using Autodesk.Revit.UI;
using Eltador.Cad.Sounds;
using Eltador.Revit.Plugin.Auralization;
using Eltador.Revit.Plugin.Revit;
using Eltador.Threading;

namespace Eltador.Revit.Plugin;

public class SurfaceSoundSourcePlacementStrategy : ISoundSourcePlacementStrategy
{
	private readonly ICadDispatcher _dispatcher;

	private readonly UIApplication _application;

	private readonly ILogger _logger;

	private readonly RevitUtils _revitUtils;

	private readonly SoundSourceHelper _soundSourceHelper;

	public SurfaceSoundSourcePlacementStrategy(ICadDispatcher dispatcher, UIApplication application, RevitUtils revitUtils, SoundSourceHelper soundSourceHelper, ILogger logger)
	{
		_dispatcher = dispatcher;
		_application = application;
		_logger = logger;
		_revitUtils = revitUtils;
		_soundSourceHelper = soundSourceHelper;
	}

	public async Task PlaceSoundSourceAsync(string file)
	{
		await _dispatcher.InvokeAsync(delegate
		{
			PlaceOnSurface(file);
		});
	}

	private void PlaceOnSurface(string file)
	{
		UIDocument activeUIDocument = _application.ActiveUIDocument;
		// Picking needs a graphical view, so a non-graphical active view is replaced with the
		// active graphical view before the pick.
		activeUIDocument.ActiveView = activeUIDocument.ActiveGraphicalView;
		PickPointResult pickPointResult = _revitUtils.SetWorkPlaneAndPickPoint(activeUIDocument, 2f);
		if (pickPointResult.Canceled)
		{
			return;
		}
		if (!pickPointResult.Success)
		{
			_logger.LogInformation("Cannot determine work plane for selected face location");
			return;
		}
		// Reached only after a successful pick, so the picked point is the one used for the new
		// sound source.
		_soundSourceHelper.CreateSoundSource(activeUIDocument.Document, pickPointResult.Point, null, file);
	}
}
