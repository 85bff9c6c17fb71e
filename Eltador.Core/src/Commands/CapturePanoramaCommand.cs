/*
 * Provides the mono or stereo panorama capture command, chosen by the isStereo flag. It keeps its
 * enabled state and help text in step with renderer, license, headset, projection, GUI mode,
 * uploads migration and site-context state by rerunning SetAvailability on each change event. The
 * nested Executor does the capture: Execute checks preconditions, reads the current camera, starts
 * ExecutePanoramaCaptureAsync and shows progress. The async part occupies the capture state,
 * pauses live updates and renders into a temporary PNG. It then waits for the renderer's
 * completion callback, passes the bytes to the panorama creator and releases everything it took.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Eltador.Hmd;
using Eltador.Renderer;
using Eltador.RendererApi;

namespace Eltador.Commands
{
  public abstract class CapturePanoramaCommand<T> : Command<T> where T : ICommandExecutor
  {
    private readonly IEltadorInstance _eltadorInstance;
    private readonly IHmdState _hmdState;
    private readonly IRendererActiveDocumentObserver _rendererActiveDocumentObserver;
    private readonly PanoramaCaptureState _panoramaCaptureState;
    private readonly IEltadorCameraProjectionState _cameraProjectionState;
    private readonly IApplicationState _applicationState;
    private readonly UploadsMigration.UploadsMigrationState _uploadsMigrationState;
    private readonly License.ILicenseLogic _licenseLogic;
    private readonly bool _isStereo;
    private readonly SiteContext.SiteContextState _siteContextState;

    protected CapturePanoramaCommand(
      License.ILicenseLogic licenseLogic,
      IEltadorInstance eltadorInstance,
      IHmdState hmdState,
      IRendererActiveDocumentObserver rendererActiveDocumentObserver,
      PanoramaCaptureState panoramaCaptureState,
      IEltadorCameraProjectionState cameraProjectionState,
      IApplicationState applicationState,
      UploadsMigration.UploadsMigrationState uploadsMigrationState,
      bool isStereo,
      SiteContext.SiteContextState siteContextState)
    {
      _licenseLogic = licenseLogic;
      _eltadorInstance = eltadorInstance;
      _hmdState = hmdState;
      _rendererActiveDocumentObserver = rendererActiveDocumentObserver;
      _panoramaCaptureState = panoramaCaptureState;
      _cameraProjectionState = cameraProjectionState;
      _applicationState = applicationState;
      _uploadsMigrationState = uploadsMigrationState;
      _isStereo = isStereo;
      _siteContextState = siteContextState;
      Title = isStereo ? Localization.Commands.CapturePanorama_Stereo_Title : Localization.Commands.CapturePanorama_Mono_Title;

      // Runs once here so IsEnabled and HelpText are set before any of the subscribed events
      // fires.
      SetAvailability(this, EventArgs.Empty);

      _eltadorInstance.AddStartedWeakEventHandler(SetAvailability);
      _eltadorInstance.AddStoppedWeakEventHandler(SetAvailability);
      // An empty property name subscribes to every property change of the source, so any change on
      // these states re-evaluates availability.
      PropertyChangedEventManager.AddHandler(_licenseLogic, SetAvailability, string.Empty);
      PropertyChangedEventManager.AddHandler(_panoramaCaptureState, SetAvailability, string.Empty);
      PropertyChangedEventManager.AddHandler(_cameraProjectionState, SetAvailability, string.Empty);
      PropertyChangedEventManager.AddHandler(_hmdState, SetAvailability, string.Empty);
      PropertyChangedEventManager.AddHandler(_rendererActiveDocumentObserver, SetAvailability, string.Empty);
      WeakEventManager<IApplicationState, GuiModeChangedEventArgs>.AddHandler(_applicationState, nameof(_applicationState.GuiModeChanged), SetAvailability);
      // Only IsMigrating changes are observed here; other properties of the migration state do not
      // trigger re-evaluation.
      PropertyChangedEventManager.AddHandler(_uploadsMigrationState, SetAvailability, nameof(_uploadsMigrationState.IsMigrating));
      PropertyChangedEventManager.AddHandler(_siteContextState, SetAvailability, string.Empty);
    }

    /// <summary>
    /// IsEnabled needs all nine conditions at once, while GetHelpText reports only the first
    /// blocking reason in a fixed order: GUI mode, headset, projection, site-context editing, then
    /// license. Some conditions disable the command but leave the normal description as help text:
    /// a stopped renderer, no active document, an unavailable capture state or a running migration.
    /// </summary>
    private void SetAvailability(object sender, EventArgs args)
    {
      var isFeatureAvailable = _licenseLogic.IsFeaturePanoramaAvailable;
      // Bim, Collaboration and AssetLibrary modes each block the command; every other mode counts
      // as valid.
      var isValidApplicationMode = _applicationState.GuiMode != GuiMode.Bim && _applicationState.GuiMode != GuiMode.Collaboration && _applicationState.GuiMode != GuiMode.AssetLibrary;
      
      string GetHelpText()
      {
        string action = _isStereo ? Localization.Commands.CapturePanorama_Stereo_Title : Localization.Commands.CapturePanorama_Mono_Title;
        if (!isValidApplicationMode)
        {
          var mode = GuiModeTextConverter.ConvertToLocalizedText(_applicationState.GuiMode);
          return string.Format(Localization.Commands.Shared_Error_LeaveModeConfirmation_Title, mode, action);
        }

        if (_hmdState.IsEnabled)
        {
          return Localization.Commands.CommandLockedInVR_HelpText;
        }

        if (!_cameraProjectionState.IsInPerspectiveMode)
        {
          return string.Format(Localization.Commands.Shared_Error_ProjectionMode_NotInPerspective, action);
        }

        if (_siteContextState.IsEditModeEnabled)
        {
          return string.Format(Localization.Commands.CommandLockedInSiteContext_HelpText, action);
        }

        var description = _isStereo ? Localization.Commands.CapturePanorama_Stereo_HelpText : Localization.Commands.CapturePanorama_Mono_HelpText;

        // We'll disable the command, but not destroy the text.
        if (!isFeatureAvailable)
        {
          // Example: with the feature unlicensed, the help text is the not-included title, the
          // newline that FeatureDisabled adds, then the usual description on the next line.
          return $"{FeatureDisabled}{description}";
        }

        return description;
      }

      // IsChecked is cleared on every evaluation, so this command never shows as toggled on.
      IsChecked = false;
      IsEnabled = isFeatureAvailable &&
                  _eltadorInstance.IsRunning &&
                  !_hmdState.IsEnabled &&
                  _rendererActiveDocumentObserver.Source != null &&
                  _cameraProjectionState.IsInPerspectiveMode &&
                  isValidApplicationMode &&
                  _panoramaCaptureState.IsAvailable &&
                  !_uploadsMigrationState.IsMigrating &&
                  !_siteContextState.IsEditModeEnabled;
      HelpText = GetHelpText();
    }

    /// <summary>
    /// Holds its own references to most of the command's dependencies and its own isStereo flag.
    /// That flag picks the capture mode, the title used in messages and the command name.
    /// </summary>
    public abstract class Executor : CommandExecutor
    {
      private readonly IEltadorInstance _instance;
      private readonly License.ILicenseLogic _licenseLogic;
      private readonly CommandErrorHandler _errorHandler;
      private readonly Panorama.IPanoramaCreator _creator;
      private readonly PanoramaCaptureState _panoramaCaptureState;
      private readonly IEltadorCameraProjectionState _cameraProjectionState;
      private readonly bool _isStereo;
      private readonly ILogger _logger;
      private readonly FileSystem.IFileSystemProvider _fileSystemProvider;
      private readonly Hmd.IHmdState _hmdState;
      private readonly IApplicationState _applicationState;
      private readonly UploadsMigration.UploadsMigrationState _uploadsMigrationState;
      private readonly WorldTransfer.ILiveUpdatesState _liveUpdatesState;
      private readonly Renderer.IRendererWindowInteractionProvider _rendererWindowInteractionProvider;
      private readonly Func<Gui.IProgressInfo> _progressInfoFactory;
      private readonly IRendererActiveDocumentObserver _rendererActiveDocumentObserver;
      private readonly EltadorSettings.ObservableSettingsData _currentSettingsData;

      /// <summary>
      /// Used both as the method name stored in CommandExecutionException and as a format argument
      /// in several error messages.
      /// </summary>
      private string CommandName => _isStereo ? "CapturePanoramaStereoCommand" : "CapturePanoramaMonoCommand";

      protected Executor(
        Panorama.IPanoramaCreator creator,
        IEltadorInstance instance,
        License.ILicenseLogic licenseLogic,
        CommandErrorHandler errorHandler,
        PanoramaCaptureState panoramaCaptureState,
        IEltadorCameraProjectionState cameraProjectionState,
        bool isStereo,
        ILogger logger,
        FileSystem.IFileSystemProvider fileSystemProvider,
        Hmd.IHmdState hmdState,
        IApplicationState applicationState,
        UploadsMigration.UploadsMigrationState uploadsMigrationState,
        WorldTransfer.ILiveUpdatesState liveUpdatesState,
        Renderer.IRendererWindowInteractionProvider rendererWindowInteractionProvider,
        Func<Gui.IProgressInfo> progressInfoFactory,
        IRendererActiveDocumentObserver rendererActiveDocumentObserver,
        EltadorSettings.SettingsDataProvider settingsDataProvider)
      {
        _creator = creator;
        _instance = instance;
        _licenseLogic = licenseLogic;
        _errorHandler = errorHandler;
        _panoramaCaptureState = panoramaCaptureState;
        _cameraProjectionState = cameraProjectionState;
        _isStereo = isStereo;
        _logger = logger;
        _fileSystemProvider = fileSystemProvider;
        _hmdState = hmdState;
        _applicationState = applicationState;
        _uploadsMigrationState = uploadsMigrationState;
        _liveUpdatesState = liveUpdatesState;
        _rendererWindowInteractionProvider = rendererWindowInteractionProvider;
        _progressInfoFactory = progressInfoFactory;
        _rendererActiveDocumentObserver = rendererActiveDocumentObserver;
        // CurrentSettingsData is read once here; the setting lookups at capture time go through
        // this stored object.
        _currentSettingsData = settingsDataProvider.CurrentSettingsData;
      }

      /// <summary>
      /// Checks run in order, and each failure throws to the caller: license, running renderer,
      /// non-orthographic projection, headset off, GUI mode, open document, no migration. The
      /// camera is read before capture starts, so the panorama's camera data reflect the view at
      /// the moment of the request.
      /// </summary>
      public override void Execute()
      {
        var action = _isStereo ? Localization.Commands.CapturePanorama_Stereo_Title : Localization.Commands.CapturePanorama_Mono_Title;
        if (!_licenseLogic.IsFeaturePanoramaAvailable)
        {
          throw new License.EltadorLicenseInvalidException(action);
        }

        if (!_instance.IsRunning)
        {
          throw new Renderer.EltadorNotStartedException();
        }

        if (_cameraProjectionState.IsInOrthographicMode)
        {
          throw new CommandExecutionException(CommandName, string.Format(Localization.Commands.Shared_Error_ProjectionMode, action), null);
        }

        if (_hmdState.IsEnabled)
        {
          throw new CommandExecutionException(CommandName, string.Format(Localization.Commands.Shared_Error_InvalidOperation_Body, action), null);
        }

        if (_applicationState.GuiMode == GuiMode.Bim || _applicationState.GuiMode == GuiMode.Collaboration)
        {
          var mode = GuiModeTextConverter.ConvertToLocalizedText(_applicationState.GuiMode);
          var errorMessage = string.Format(Localization.Commands.Shared_Error_LeaveModeConfirmation_Title, mode, action);
          throw new CommandExecutionException(CommandName, errorMessage, null);
        }

        if (_rendererActiveDocumentObserver.Source == null)
        {
          throw new CommandExecutionException(CommandName, string.Format(Localization.Commands.Shared_Error_DocumentClosed, CommandName, null), null);
        }

        if (_uploadsMigrationState.IsMigrating)
        {
          throw new CommandExecutionException(CommandName, string.Format(Localization.Commands.Shared_Error_UploadsMigrationInProgress_Body, CommandName, null), null);
        }

        // The temp file name is a new GUID in D format (32 hex digits grouped 8-4-4-4-12) plus
        // .png, so each capture writes its own file. ExecutePanoramaCaptureAsync deletes it when
        // done.
        var fileName = Path.Combine(FileSystem.TempPath.GetTempPath(), $"{Guid.NewGuid():D}.png");

        EltadorAPI.CameraParams camera;
        // This API scope is disposed right after the camera read, before the async part opens its
        // own scope for capturing.
        using (var api = _instance.BeginApiScope())
        {
          if (!api.TryGetCameraApi(out var cameraApi))
          {
            throw new Renderer.EltadorRendererException(EltadorResult.GENERIC_ERROR, "Could not acquire camera API");
          }
          cameraApi.GetCamera(out camera);
        }

        var progressInfo = _progressInfoFactory();
        try
        {
          // The async method runs synchronously up to its first await. An exception raised before
          // that point, such as failing to acquire the capture API or to occupy the capture state,
          // leaves the returned task already faulted here.
          var asyncOperation = ExecutePanoramaCaptureAsync(fileName, camera, progressInfo);
          if (asyncOperation.IsFaulted)
          {
            // The inner exception is rethrown unwrapped so the typed catch below can match
            // CaptureStateCouldNotOccupyException; other types propagate to the caller.
            throw asyncOperation.Exception.InnerException;
          }
          // Progress is shown only after capture has started; the async method has already
          // attached the cancellation source and the initial title.
          _rendererWindowInteractionProvider.ShowProgress(progressInfo);
        }
        catch (OperationCanceledException)
        {
          // Capture has been canceled. Nothing to do.
        }
        catch (Renderer.CaptureStateCouldNotOccupyException e)
        {
          // A failed occupation is reported as a capture already in progress, with the command
          // name and the original message.
          throw new CommandExecutionException(CommandName, string.Format(Localization.Commands.Shared_Error_CaptureInProgress_Body, CommandName, e.Message), null);
        }
      }

      /// <summary>
      /// Failures from the capture result check onward are shown through the error handler rather
      /// than thrown, and the finally block cleans up in every such case.
      /// </summary>
      private async Task ExecutePanoramaCaptureAsync(string fileName, EltadorAPI.CameraParams camera, Gui.IProgressInfo progressInfo)
      {
        using (var apiScope = _instance.BeginApiScope())
        {
          // Capturing has priority over custom graphics updates.
          if (!apiScope.TryGetCaptureApi(out var captureApi))
          {
            throw new Renderer.EltadorRendererException(EltadorResult.GENERIC_ERROR, "Could not acquire capture API");
          }
          // Live updates are blocked before the capture state is started; the catch below removes
          // the reason again if starting or configuring fails.
          _liveUpdatesState.AddBlockingReason(WorldTransfer.LiveUpdateBlockingReason.Capturing);
          // The mode is written to the shared capture state before Start, so it is set even if
          // Start then throws.
          _panoramaCaptureState.IsStereo = _isStereo;
          try
          {
            _panoramaCaptureState.Start();
            captureApi.ConfigurePanorama(_isStereo);
          }
          catch
          {
            _liveUpdatesState.RemoveBlockingReason(WorldTransfer.LiveUpdateBlockingReason.Capturing);
            // Releases the capture state if Start took it; while another capture holds it, this
            // throws and is ignored.
            try { _panoramaCaptureState.Stop(); } catch { }
            throw;
          }

          _logger.LogInformation($"Capturing panorama -> '{fileName}'");

          // The token source is handed to the progress info; cancelling it while waiting stops
          // capturing through the registration below.
          CancellationTokenSource cts = new CancellationTokenSource();
          // we are explicitly locking here with TaskCompletionSource because we need to works on the captured data before return
          var tcs = new TaskCompletionSource<string>();

          progressInfo.SetCancellationTokenSource(cts);
          progressInfo.SetProgress(0, Localization.Panorama.Export_Title, null);

          // Resolution and quality are read only to be reported to click tracking after a
          // successful export.
          BasicTypes.PanoramaResolution resolution = _currentSettingsData.GetSetting<EltadorSettings.Setting.PanoramaResolution>().Value.Value;
          BasicTypes.RenderQuality quality = _currentSettingsData.GetSetting<EltadorSettings.Setting.RenderQuality>().Value.Value;

          // The completion callback cancels the task if the renderer stopped meanwhile; otherwise
          // it maps the result code. The progress callback scales a fraction to a percentage:
          // 0.375 becomes 37 after the int cast. progressScope is disposed in the finally block.
          var result = captureApi.StartPanoramaCapturing(fileName, code =>
          {
            // Renderer was stopped while we waited for the panorama to finish capturing.
            if (!_instance.IsRunning)
            {
              tcs.SetCanceled();
              return;
            }

            var result = (EltadorResult)code;
            // Completing the task inside Task.Run means continuations that run on completion run
            // on a thread-pool thread instead of inside this callback. SUCCESS yields the file
            // name, CANCELLED cancels, and any other code faults with a renderer exception.
            _ = Task.Run(() =>
            {
              switch (result)
              {
                case EltadorResult.SUCCESS:
                  tcs.SetResult(fileName);
                  break;
                case EltadorResult.CANCELLED:
                  tcs.SetCanceled();
                  break;
                default:
                  tcs.SetException(new Renderer.EltadorRendererException(result, "Panorama rendering failed"));
                  break;
              }
            });
            // continue here to reduce the waiting time before exit from operation

          }, progress => progressInfo.SetProgress((int)(progress * 100), progressInfo.Title, null), out var progressScope);
          try
          {
            // Only a SUCCESS start waits for the callback. INVALID_PARAMETER and all other codes
            // throw at once into the catch below, and finally still cleans up.
            switch (result)
            {
              case EltadorResult.SUCCESS:
                // StopCapturing is called on cancellation only while waiting; once the
                // registration is disposed, a later cancel no longer reaches the capture API.
                using (cts.Token.Register(() => captureApi.StopCapturing()))
                {
                  // A cancelled capture makes this await throw an OperationCanceledException,
                  // which the error handler ignores; a failed one rethrows the renderer exception.
                  await tcs.Task;
                }
                break;
              case EltadorResult.INVALID_PARAMETER:
                throw new CommandExecutionException(CommandName, string.Format(Localization.Commands.Shared_Error_InvalidOperation_Body, CommandName), null);
              default:
                throw new CommandExecutionException(CommandName, Localization.Commands.CapturePanorama_Error_Generic_Body, null);
            }

            _logger.LogInformation($"Creating panorama for -> '{fileName}'");

            // Progress becomes indeterminate while the file is read and the panorama is created,
            // since no fraction is reported for that step.
            progressInfo.SetIndeterminate(progressInfo.Title, null);

            var data = _fileSystemProvider.ReadAllBytes(fileName);
            var cameraParams = Panorama.PanoramaCameraParamsCreator.Create(camera);
            _creator.CreatePanorama(data, _rendererActiveDocumentObserver.Source.Name, _isStereo, cameraParams);

            ClickTracking.ExportObserver.OnExportComplete(new ClickTracking.PanoramaExportUserAction(new ClickTracking.RenderingPanoramaData(_isStereo, resolution, quality)));
          }
          catch (Exception e)
          {
            // The renderer window interaction provider is passed explicitly, so the handler does
            // not choose a provider by focus.
            _errorHandler.HandleException(e, _rendererWindowInteractionProvider);
          }
          finally
          {
            // Cleanup runs on success, failure and cancellation. Progress callbacks are released,
            // progress is completed, the token source is disposed and live updates are unblocked.
            // Then the capture state is stopped and the temp file deleted.
            progressScope.Dispose();
            progressInfo.Complete();
            cts.Dispose();
            _liveUpdatesState.RemoveBlockingReason(WorldTransfer.LiveUpdateBlockingReason.Capturing);
            // Each final step runs in its own try, so a failing Stop does not keep the temporary
            // file from being deleted.
            var onFinish = new Action[] {
              _panoramaCaptureState.Stop,
              () => _fileSystemProvider.Delete(fileName),
            };
            // Don't crash the renderer just because we can't delete the temporary file we've just created.
            // Just ignore any exception, since we only want to clean up and don't have any use in crashing the renderer
            foreach (var action in onFinish)
            {
              try
              {
                action();
              }
              catch
              {
                // ignored
              }
            }
          }
        }
      }
    }

  }
}
