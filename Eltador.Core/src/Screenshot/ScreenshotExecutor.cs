/*
 * Takes renderer screenshots, either to a user-chosen file or to a temporary PNG, after checking
 * that the instance is running and the license allows screenshots. A file name comes from the
 * automatic folder and a timestamp, or from a save dialog. The capture API reports its result
 * through a callback, which completes a TaskCompletionSource that the async method awaits. After
 * that, file and image details go to ExportObserver. _lastTargetDirectory remembers where the last
 * interactive or automatic screenshot went. _fileDialogConfirmationPending turns away new requests
 * while a file-name prompt is open.
 */
#region Using directives

using System;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Eltador.ClickTracking;
using Eltador.EltadorSettings;
using static Eltador.EltadorSettings.Setting;
using Eltador.FileSystem;
using Eltador.IO;
using Eltador.License;
using Eltador.Localization;
using Eltador.Renderer;
using Eltador.RendererApi;

#endregion Using directives

namespace Eltador.Screenshot
{
    using Commands = Eltador.Localization.Commands;

	public class ScreenshotExecutor
	{
		private readonly ObservableSettingsData _settingsData;
		private readonly IRendererWindowInteractionProvider _rendererWindowInteractionProvider;
		private readonly ScreenshotInteractionService _screenshotInteractionService;
		private readonly IEltadorInstance _eltadorInstance;
		private readonly ScreenshotCaptureState _screenshotCaptureState;
		private readonly IFileSystemProvider _fileSystemProvider;
		private readonly ILicenseLogic _licenseLogic;

		/// <summary>
		/// Starts as the user's My Pictures folder. It is the fallback when no automatic folder is
		/// set, and the starting folder when asking for a replacement folder.
		/// </summary>
		private string _lastTargetDirectory;
		private bool _fileDialogConfirmationPending;

		public ScreenshotExecutor(SettingsDataProvider settingsProvider, IRendererWindowInteractionProvider rendererWindowInteractionProvider, ScreenshotInteractionService screenshotInteractionService, IEltadorInstance eltadorInstance, ScreenshotCaptureState screenshotCaptureState, IFileSystemProvider fileSystemProvider, ILicenseLogic licenseLogic)
		{
			_rendererWindowInteractionProvider = rendererWindowInteractionProvider;
			_screenshotInteractionService = screenshotInteractionService;
			_eltadorInstance = eltadorInstance;
			_screenshotCaptureState = screenshotCaptureState;
			_fileSystemProvider = fileSystemProvider;
			_licenseLogic = licenseLogic;

			_settingsData = settingsProvider.CurrentSettingsData;
			_lastTargetDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
		}

		public Task<string> TakeScreenshotAsync(EltadorAPI.EltadorCallbackProcProgress onProgressChanged = default, CancellationToken cancellationToken = default)
		{
			ThrowIfNotAvailable();

			// A second request while a prompt is still open, or a prompt that yields no name, ends
			// with OperationCanceledException instead of a screenshot.
			if (_fileDialogConfirmationPending || !TryGetFileName(out var fileName))
				throw new OperationCanceledException(cancellationToken);

			var task = ExecuteTakeScreenshotAsync(fileName, onProgressChanged, cancellationToken);
			// Set as soon as the capture task exists, so the directory is remembered even if the
			// capture later fails or is cancelled.
			_lastTargetDirectory = Path.GetDirectoryName(fileName);
			return task;
		}

		public Task<string> TakeScreenshotToTempFileAsync(EltadorAPI.EltadorCallbackProcProgress onProgressChanged = default, CancellationToken cancellationToken = default)
		{
			ThrowIfNotAvailable();

			// A random GUID name in "D" format is always saved as .png in the temp folder. No
			// prompt is shown and _lastTargetDirectory is left unchanged.
			var fileName = Path.Combine(TempPath.GetTempPath(), $"{Guid.NewGuid():D}.png");
			return ExecuteTakeScreenshotAsync(fileName, onProgressChanged, cancellationToken);
		}

		private void ThrowIfNotAvailable()
		{
			if (!_eltadorInstance.IsRunning)
				throw new EltadorNotStartedException();

			if (!_licenseLogic.IsFeatureScreenshotAvailable)
				throw new EltadorLicenseInvalidException(Commands.TakeScreenshot_Title);
		}

		private async Task<string> ExecuteTakeScreenshotAsync(string fileName, EltadorAPI.EltadorCallbackProcProgress onProgressChanged, CancellationToken cancellationToken)
		{
			// The scope is disposed only after the capture has completed and export info has been
			// read.
			using var apiScope = _eltadorInstance.BeginApiScope();

			// ensure API before possibly long running operation
			if (!apiScope.TryGetCaptureApi(out IEltadorCaptureApi captureApi))
				throw new EltadorRendererException(EltadorResult.ENGINE_NOT_INITIALIZED, "Could not acquire capture API");

			// The callback's work is started on this scheduler. The TaskCompletionSource has no
			// options, so the continuation after "await tcs.Task" may run inline inside SetResult;
			// this keeps it off the callback's thread.
			var scheduler = TaskScheduler.Current;
			var tcs = new TaskCompletionSource<string>();

			_screenshotCaptureState.Start();
			try
			{
				var result = captureApi.StartScreenshotCapturing(fileName, 
					code =>
					{
						// OK yields the file name, CANCELLED makes the await throw a cancellation
						// exception, and any other code becomes an EltadorRendererException
						// carrying that code.
						var resultCategory = (EltadorResult) code;
						new Task(() =>
						{
							switch (resultCategory)
							{
								case EltadorResult.OK:
									tcs.SetResult(fileName);
									break;
								case EltadorResult.CANCELLED:
									tcs.SetCanceled();
									break;
								default:
									tcs.SetException(new EltadorRendererException(resultCategory, "Screenshot rendering failed"));
									break;
							}
						}).Start(scheduler);
					}, onProgressChanged, out IDisposable callbackDisposable);

				// Keeps the callback registration alive until the result has been awaited and
				// reported.
				using (callbackDisposable)
				{
					if (result != EltadorResult.OK)
						throw new EltadorRendererException(result, "Could not start screenshot render");

					// Cancelling only asks the capture API to stop. The awaited task still ends
					// through the callback's result code. The registration is removed once the
					// wait ends.
					using (cancellationToken.Register(() => captureApi.StopCapturing()))
						await tcs.Task;

					// Extract export info (image size, file size, etc.) before scope ends
					long fileSize = 0;
					Size imageSize = default;
					// Failure to read the file or its pixel size is swallowed. The export is then
					// reported with size 0 and an empty Size.
					try
					{
						fileSize = _fileSystemProvider.GetFileInfo(fileName).Length;
						imageSize = BitmapTools.GetPixelSize(fileName);
					}
					catch
					{
						// Ignore export info exceptions
					}
					// Path.GetExtension keeps the dot, so "shot.PNG" is reported as ".png".
					ExportObserver.OnExportComplete(new SingleRenderingExportUserAction(
						new RenderingImageData(
							Path.GetExtension(fileName).ToLower(),
							fileSize,
							imageSize,
							_settingsData.GetSetting<RenderQuality>().Value.Value,
							_settingsData.GetSetting<ExportBackgroundMask>().Value.Value)));

					return fileName;
				}
			}
			finally
			{
				// Runs on success, on a failed start, on cancellation and on render errors, so
				// each Start is matched by a Stop.
				_screenshotCaptureState.Stop();
			}
		}

		private bool TryGetFileName(out string fileName)
		{
			try
			{
				// Cleared in finally, so the flag cannot stay set after a thrown dialog error.
				_fileDialogConfirmationPending = true;

				// Get the relevant parameters

				var filenameBase = "Eltador_" + GetCurrentTimestamp();

				var defaultPath = _settingsData.GetValue<ScreenshotAutoFolder, string>();
				if (string.IsNullOrEmpty(defaultPath))
					defaultPath = _lastTargetDirectory;

				var extension = GetExtension();

				// Check if we have enough information to save the screenshot immediately
				var useAutomaticFilename = _settingsData.GetValue<ScreenshotAutoFileNameEnabled, bool>();
				// With an automatic name, no dialog is shown unless the folder is missing. For
				// example, an empty ScreenshotAutoFolder and extension "png" give "<last
				// folder>\Eltador_yyyy-MM-dd-HH-mm-ss.png".
				if (useAutomaticFilename)
				{
					// === AUTO SAVE ===

					if (!_fileSystemProvider.DirectoryExists(defaultPath))
					{
						// The user is told the configured folder is missing and is then asked for
						// another one. An empty answer makes the method return false.
						_rendererWindowInteractionProvider.RequestAcknowledgment(Commands.TakeScreenshot_Title, string.Format(Commands.RenderImage_DefaultFolderMissing_Body, VisualSettings.VisualSettings_Title, VisualSettings.VisualSettings_Capture_Name));
						var pathRequest = new PathRequest(Commands.ImageRendering_OutputDir_Title, _lastTargetDirectory);

						defaultPath = _rendererWindowInteractionProvider.RequestFolderReadPath(pathRequest);
					}

					fileName = string.IsNullOrEmpty(defaultPath) ? null : Path.Combine(defaultPath, filenameBase + "." + extension);

					return fileName != null;
				}
				// == INTERACTIVE SAVE DIALOG ==

				fileName = _screenshotInteractionService.RequestScreenshotFileWritePath(defaultPath, filenameBase, extension);

				// A null or empty path from the dialog counts as the user cancelling.
				return !string.IsNullOrEmpty(fileName);
			}
			finally
			{
				_fileDialogConfirmationPending = false;
			}
		}

		private string GetCurrentTimestamp()
		{
			// Local time in invariant culture, so the digits and hyphens in the name do not depend
			// on the user's locale.
			return DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss", System.Globalization.CultureInfo.InvariantCulture);
		}

		private string GetExtension()
		{
			var extension = _settingsData.GetValue<ScreenshotDefaultExtension, string>();
			// An unset extension setting falls back to PNG.
			if (string.IsNullOrEmpty(extension))
				extension = FileFormat.Png.Extension;

			return extension;
		}
	}
}
