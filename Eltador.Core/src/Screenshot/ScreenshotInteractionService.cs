/*
 * Shows a save-file dialog for screenshots on the UI dispatcher. It builds a filter from the known
 * screenshot formats and preselects the format matching the requested extension.
 */
using System;
using System.Linq;
using Eltador.IO;
using Eltador.Localization;
using Eltador.Renderer;

namespace Eltador.Screenshot
{
    using Commands = Eltador.Localization.Commands;

	public class ScreenshotInteractionService
	{
		private readonly IRendererWindowInteractionProvider _interactionProvider;
		private readonly IEltadorUiDispatcher _uiDispatcher;

		public ScreenshotInteractionService(IRendererWindowInteractionProvider interactionProvider, IEltadorUiDispatcher uiDispatcher)
		{
			_interactionProvider = interactionProvider;
			_uiDispatcher = uiDispatcher;
		}

		public string RequestScreenshotFileWritePath(string targetDirectory, string filename, string extension)
		{
			var imageFormats = FileFormat.ScreenshotFormats.ToList();

			// Leading or trailing dots are removed, so ".png" and "png" match the same format.
			extension = extension.Trim('.');
			// The filter index is 1-based. A matching first format gives 1, and an unknown
			// extension gives FindIndex's -1 plus one, which is 0.
			var filterIndex = imageFormats.FindIndex(f => f.Extensions.Any(e => string.Equals(e, extension, StringComparison.InvariantCultureIgnoreCase))) + 1;
			// Each format becomes "Title|*.ext1;*.ext2"; for example, title "PNG" with extension
			// "png" gives "PNG|*.png".
			var filter = string.Join("|", imageFormats.Select(f => f.Title + "|" + string.Join(";", f.Extensions.Select(e => "*." + e))));

			return _uiDispatcher.Invoke(() => _interactionProvider.RequestFileWritePath(filter, Commands.TakeScreenshot_Save_Title, filename, targetDirectory, filterIndex));
		}
	}
}
