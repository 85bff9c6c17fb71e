using System.IO;
using Eltador.FileSystem;
using Eltador.Localization;

namespace Eltador.Auralization
{
    /// <summary>
    /// Opens the file dialog for sound sources and remembers the last folder used.
    /// </summary>
    public class SoundFileSelector
    {
        private static readonly string SoundFileFilter = $"{Localization.Commands.Auralization_SoundFiles_Name}|*.wav;*.mp3;*.ogg";
        private readonly IInteractionProvider _interactionProvider;
        private readonly IFileSystemProvider _fileSystemProvider;
        private readonly IProjectSettings _projectSettings;

        public SoundFileSelector(IInteractionProvider interactionProvider, IFileSystemProvider fileSystemProvider,
            IProjectSettings projectSettings)
        {
            _interactionProvider = interactionProvider;
            _fileSystemProvider = fileSystemProvider;
            _projectSettings = projectSettings;
        }

        /// <summary>
        /// Returns the chosen file, or null when the dialog is cancelled or the file does not exist.
        /// Without an initial directory the last folder used is offered.
        /// </summary>
        public string ShowOpenSoundFileDialog(string initialDirectory = null)
        {
            var request = new PathRequest(null, initialDirectory ?? _projectSettings.GetLastUsedPath(nameof(SoundFileSelector)), null, SoundFileFilter);
            string filepath = _interactionProvider.RequestFileReadPath(request);
            if (string.IsNullOrEmpty(filepath) || !_fileSystemProvider.Exists(filepath))
            {
                return null;
            }

            _projectSettings.SetLastUsedPath(nameof(SoundFileSelector), Path.GetDirectoryName(filepath));
            return filepath;
        }
    }
}
