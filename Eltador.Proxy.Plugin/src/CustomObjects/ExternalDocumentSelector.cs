/*
 * Asks the user for a .skp file to read or write, starting in the folder last used for this
 * purpose. The read variant also requires the chosen file to exist. A successful choice stores its
 * folder as the new last-used path.
 */
using System.IO;
using Eltador.FileSystem;
using Eltador.Localization;
using Unity;

namespace Eltador.Proxy.Plugin.CustomObjects
{
	public class ExternalDocumentSelector
	{
		private static readonly string SkpFileFilter = $"{SketchUp.ExportedModels_Name}|*.skp";
		private readonly IInteractionProvider _interactionProvider;
		private readonly IFileSystemProvider _fileSystemProvider;
		private readonly IProjectSettings _projectSettings;

		public ExternalDocumentSelector(IInteractionProvider interactionProvider,
			IFileSystemProvider fileSystemProvider, IProjectSettings projectSettings)
		{
			_interactionProvider = interactionProvider;
			_fileSystemProvider = fileSystemProvider;
			_projectSettings = projectSettings;
		}

		public bool TrySelectExternalDocumentFile(out string filepath)
		{
			// The dialog starts in the folder stored under this class's name, so reads and writes
			// share one remembered location.
			var request = new PathRequest(null, _projectSettings.GetLastUsedPath(nameof(ExternalDocumentSelector)), null, SkpFileFilter);
			filepath = _interactionProvider.RequestFileReadPath(request);
			// The method returns false for an empty choice or a file that does not exist. filepath
			// still holds whatever the dialog returned.
			if (string.IsNullOrEmpty(filepath) || !_fileSystemProvider.Exists(filepath))
			{
				return false;
			}

			// The folder is remembered only after a successful choice, so a cancelled or invalid
			// pick leaves the stored path unchanged.
			_projectSettings.SetLastUsedPath(nameof(ExternalDocumentSelector), Path.GetDirectoryName(filepath));
			return true;
		}

		public bool TrySelectExternalDocumentWriteFile(string name, out string filepath)
		{
			// The suggested file name gets .skp appended, for example "Room" becomes "Room.skp".
			// Existence is not checked, since a file to be written may be new.
			var request = new PathRequest(SketchUp.Commands_ExternalDocument_Title, _projectSettings.GetLastUsedPath(nameof(ExternalDocumentSelector)), $"{name}.skp", SkpFileFilter);
			filepath = _interactionProvider.RequestFileWritePath(request);
			if (string.IsNullOrEmpty(filepath))
			{
				return false;
			}

			_projectSettings.SetLastUsedPath(nameof(ExternalDocumentSelector), Path.GetDirectoryName(filepath));
			return true;
		}
	}
}
