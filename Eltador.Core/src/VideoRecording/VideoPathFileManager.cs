/*
 * Saves and loads each CAD document's video path as raw bytes in an XML file, using file dialogs
 * and yes/no prompts from the interaction provider. The last file chosen in either dialog is
 * stored under a single settings key, and both dialogs start from it. The manager also listens for
 * video path removals in the capture state and offers to save a modified path first. A successful
 * save marks the path Clean, so it no longer triggers that offer.
 */
using System;
using System.IO;
using Eltador.Cad.Documents;
using Eltador.FileSystem;
using Eltador.Localization;
using Eltador.Renderer;

namespace Eltador.VideoRecording
{
    using Commands = Eltador.Localization.Commands;

    public class VideoPathFileManager
    {
        /// <summary>
        /// A single key serves both save and load, so each dialog opens at the file last chosen in
        /// either one.
        /// </summary>
        private const string PathIdVideoPathFileManager = "VideoPathFileManager";
        /// <summary>
        /// Used only by SavePath when no path is stored; its directory part is empty, so that
        /// dialog has no start folder.
        /// </summary>
        private const string DefaultVideoPathName = "Eltador_VideoPath.xml";

        private readonly VideoCaptureState _videoCaptureState;
        private readonly IFileSystemProvider _fileSystemProvider;
        private readonly IInteractionProvider _interactionProvider;
        private readonly IProjectSettings _projectSettings;
        private readonly IApplicationState _applicationState;

        public VideoPathFileManager(VideoCaptureState videoCaptureState, IFileSystemProvider fileSystemProvider, IInteractionProvider interactionProvider, IProjectSettings projectSettings, IApplicationState applicationState)
        {
            _videoCaptureState = videoCaptureState;
            _fileSystemProvider = fileSystemProvider;
            _interactionProvider = interactionProvider;
            _projectSettings = projectSettings;
            _applicationState = applicationState;
            _videoCaptureState.RemovingVideoPath += VideoCaptureState_RemovingVideoPath;
        }

        /// <summary>
        /// Prompts only when the document has a path in the Modified state. Answering no, or
        /// cancelling the save dialog, lets the removal go ahead with the changes unsaved.
        /// </summary>
        private void VideoCaptureState_RemovingVideoPath(object sender, DocumentChangedEventArgs e)
        {
            // Before removing a VideoPath make sure to ask the user to save (if the path is not yet saved)
            if (_videoCaptureState.VideoPaths.TryGetValue(e.Document, out VideoPath path) && path.State == VideoPathState.Modified
                && _interactionProvider.RequestYesNo(
                    Commands.VideoSavePath_Title + " (" + e.Document.Name + ")",
                    string.Format(Commands.VideoPathSave_SaveOnExit_Body, e.Document.Name),
                    DialogSeverity.Question))
            {
                SavePath(e.Document);
            }
        }

        public void SavePath(ICadDocument document)
        {
            // A null document or one without a video path throws, so callers must check that a
            // path exists.
            if (document == null || !_videoCaptureState.VideoPaths.TryGetValue(document, out VideoPath videoPath))
            {
                throw new InvalidOperationException(Commands.VideoSavePath_Error_NoPath_Body);
            }

            var fileName = _projectSettings.GetLastUsedPath(PathIdVideoPathFileManager) ?? DefaultVideoPathName;
            var fileRequest = new PathRequest(
                title: Commands.VideoSavePath_Title + " (" + document.Name + ")",
                directory: Path.GetDirectoryName(fileName),
                fileName: Path.GetFileName(fileName),
                fileTypes: $"{Commands.VideoSavePath_FileType_Name} (*.xml)|*.xml",
                defaultFileType: 1
            );

            string savePath = _interactionProvider.RequestFileWritePath(fileRequest);
            // A cancelled dialog returns before anything is stored, so the path stays Modified and
            // the last used path stays as it was.
            if (string.IsNullOrEmpty(savePath))
            {
                return;
            }

            // The location is stored before the write, so a failed write still updates it, while
            // the state stays Modified because the next line is not reached.
            _projectSettings.SetLastUsedPath(PathIdVideoPathFileManager, savePath);
            _fileSystemProvider.WriteAllBytes(savePath, videoPath.Data);
            // Marked Clean only after the bytes are written.
            videoPath.State = VideoPathState.Clean;
        }

        public void LoadPath(ICadDocument targetDocument)
        {
            // Loading is refused unless capture is available and the GUI is in video editor mode.
            if (!_videoCaptureState.IsAvailable || _applicationState.GuiMode != GuiMode.VideoEditor)
            {
                throw new InvalidOperationException(string.Format(Commands.Shared_Error_InvalidOperation_Body, Commands.VideoLoadPath_Title));
            }

            // If path exists and is modified and not saved, ask the user to overwrite
            if (_videoCaptureState.ActiveVideoPath?.State == VideoPathState.Modified
                && _videoCaptureState.ActiveVideoPath.KeyframeCount > 0
                && !_interactionProvider.RequestYesNo(Commands.VideoLoadPath_Title,
                    string.Format(Commands.VideoLoadPath_Overwrite_Body, _videoCaptureState.SourceDocument.Name), DialogSeverity.Question))
            {
                return;
            }

            // Can be null here because no default name applies; Path then yields null directory
            // and file name.
            var fileName = _projectSettings.GetLastUsedPath(PathIdVideoPathFileManager);
            var fileRequest = new PathRequest(
                title: Commands.VideoLoadPath_Title + " (" + targetDocument.Name + ")",
                directory: Path.GetDirectoryName(fileName),
                fileName: Path.GetFileName(fileName),
                fileTypes: $"{Commands.VideoLoadPath_FileType_Name} (*.xml)|*.xml",
                defaultFileType: 1
            );

            string loadPath = _interactionProvider.RequestFileReadPath(fileRequest);
            if (string.IsNullOrEmpty(loadPath))
            {
                return;
            }

            // Stored before reading, so a file that fails to load is still the next starting
            // point.
            _projectSettings.SetLastUsedPath(PathIdVideoPathFileManager, loadPath);
            // Read errors propagate unwrapped; only failures inside LoadVideoPath are wrapped with
            // the file name, and the original error is kept as the inner exception.
            var data = _fileSystemProvider.ReadAllBytes(loadPath);
            try
            {
                _videoCaptureState.LoadVideoPath(targetDocument, data);
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException(string.Format(Commands.VideoLoadPath_Error_InvalidPath, Path.GetFileName(loadPath)), ex);
            }
        }
    }
}
