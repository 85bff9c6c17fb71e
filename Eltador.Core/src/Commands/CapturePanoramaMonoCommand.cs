using Eltador.Panorama;
using Eltador.RendererApi;
using Eltador.Renderer;
using Eltador.FileSystem;
using Eltador.Hmd;
using Eltador.License;
using Eltador.Gui;
using Eltador.UploadsMigration;
using Eltador.WorldTransfer;
using System;

namespace Eltador.Commands
{
    /// <summary>
    /// Mono variant of the panorama capture command. It differs from the stereo command only in
    /// passing isStereo: false to the base, so shared capture behaviour belongs in
    /// CapturePanoramaCommand.
    /// </summary>
    public class CapturePanoramaMonoCommand : CapturePanoramaCommand<CapturePanoramaMonoCommand.Executor>
    {
        public CapturePanoramaMonoCommand(
            ILicenseLogic licenseLogic,
            IEltadorInstance eltadorInstance,
            IHmdState hmdState,
            IRendererActiveDocumentObserver rendererActiveDocumentObserver,
            PanoramaCaptureState panoramaCaptureState,
            IEltadorCameraProjectionState cameraProjectionState,
            IApplicationState applicationState,
            UploadsMigrationState uploadsMigrationState,
            Eltador.SiteContext.SiteContextState siteContextState) : base(
                licenseLogic, eltadorInstance, hmdState, rendererActiveDocumentObserver, panoramaCaptureState, cameraProjectionState, 
                applicationState, uploadsMigrationState, isStereo: false, siteContextState)
        {

        }

        /// <summary>
        /// The executor hides the base executor type with new so that the generic argument names
        /// this nested class. The command and its executor must agree on isStereo: false.
        /// </summary>
        public new class Executor : CapturePanoramaCommand<Executor>.Executor
        {
            /// <summary>
            /// Every dependency is forwarded to the base unchanged. If the base constructor's
            /// parameter order changes, this argument list must change with it.
            /// </summary>
            public Executor(
                IPanoramaCreator creator,
                IEltadorInstance instance,
                ILicenseLogic licenseLogic,
                CommandErrorHandler errorHandler,
                PanoramaCaptureState panoramaCaptureState,
                IEltadorCameraProjectionState cameraProjectionState,
                ILogger logger, 
                IFileSystemProvider fileSystemProvider,
                IHmdState hmdState,
                IApplicationState applicationState,
                UploadsMigrationState uploadsMigrationState,
                ILiveUpdatesState liveUpdatesState,
                IRendererWindowInteractionProvider rendererWindowInteractionProvider,
                Func<IProgressInfo> progressInfoFactory,
                IRendererActiveDocumentObserver rendererActiveDocumentObserver,
                EltadorSettings.SettingsDataProvider settingsDataProvider) : base(
                    creator, instance, licenseLogic, errorHandler, panoramaCaptureState, cameraProjectionState, isStereo: false,
                    logger, fileSystemProvider, hmdState, applicationState, uploadsMigrationState, liveUpdatesState, rendererWindowInteractionProvider,
                    progressInfoFactory, rendererActiveDocumentObserver, settingsDataProvider)
            {
            }
        }
    }
}
