/*
 * Places a sound source at a point the user picks, passing the active view's level, and runs
 * through the dispatcher.
 */
using System;
using System.Threading.Tasks;
using Autodesk.Revit.Exceptions;
using Autodesk.Revit.UI;
using Eltador.Cad.Sounds;
using Eltador.Threading;
using static Eltador.Localization.Revit;
using OperationCanceledException = Autodesk.Revit.Exceptions.OperationCanceledException;
using InvalidOperationException = Autodesk.Revit.Exceptions.InvalidOperationException;

namespace Eltador.Revit.Plugin.Sounds
{
	public class WorkplaneSoundSourcePlacementStrategy : ISoundSourcePlacementStrategy
	{
		private readonly ICadDispatcher _dispatcher;

		private readonly UIApplication _application;

		private readonly SoundSourceHelper _soundSourceHelper;


		public WorkplaneSoundSourcePlacementStrategy(
			ICadDispatcher dispatcher,
			UIApplication application,
			SoundSourceHelper soundSourceHelper)
		{
			_dispatcher = dispatcher;
			_application = application;
			_soundSourceHelper = soundSourceHelper;
		}


		public async Task PlaceSoundSourceAsync(string file)
		{
			await _dispatcher.InvokeAsync(() => PlaceOnWorkplane(file));
		}

		private void PlaceOnWorkplane(string file)
		{
			try
			{
				var uidoc = _application.ActiveUIDocument;
				// Active view must be a graphical one
				uidoc.ActiveView = uidoc.ActiveGraphicalView;
				// Prompt user to pick point 
				var point = uidoc.Selection.PickPoint(Commands_PlaceSound_HelpText);
				// The level is passed to CreateSoundSource without a null check.
				var level = uidoc.ActiveView.GenLevel;
				_soundSourceHelper.CreateSoundSource(uidoc.Document, point, level, file);
			}
			catch (OperationCanceledException)
			{
				// Escape key pressed; do nothing
			}
			catch (InvalidOperationException e)
			{
				// A Revit InvalidOperationException from anywhere in the picking or placement is
				// rethrown as a general Exception. Its message joins the class name with the
				// localized no-work-plane text, and the original is kept as the inner exception.
				throw new Exception(nameof(WorkplaneSoundSourcePlacementStrategy)
				                  + Commands_PlaceSound_NoWorkPlane_Body, e);
			}
		}
	}
}
