/*
 * Sets up stereo panorama capture by passing isStereo: true to two separate base constructors, the
 * command's and its nested executor's, and forwarding every other dependency unchanged. The
 * command names its own nested Executor as the generic argument of CapturePanoramaCommand, which
 * ties the two types together.
 */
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
    /// Stereo variant of the panorama capture command. It mirrors the mono command line for line,
    /// apart from isStereo: true.
    /// </summary>
    public class CapturePanoramaStereoCommand : CapturePanoramaCommand<CapturePanoramaStereoCommand.Executor>
    {
        /// <summary>
        /// isStereo is a named argument placed between positional ones. C# accepts this only while
        /// it stays in its matching position in the base parameter list, so siteContextState must
        /// keep following it.
        /// </summary>
        public CapturePanoramaStereoCommand(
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
                applicationState, uploadsMigrationState, isStereo: true, siteContextState)
        {

        }

        /// <summary>
        /// new hides the Executor inherited from CapturePanoramaCommand&lt;Executor&gt;. Inside
        /// this class the name Executor resolves to this nested type, so the generic argument
        /// points back at itself.
        /// </summary>
        public new class Executor : CapturePanoramaCommand<Executor>.Executor
        {
            /// <summary>
            /// The stereo flag is set here a second time, independently of the command's
            /// constructor. Changing the capture mode means editing both places together.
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
                    creator, instance, licenseLogic, errorHandler, panoramaCaptureState, cameraProjectionState, isStereo: true,
                    logger, fileSystemProvider, hmdState, applicationState, uploadsMigrationState, liveUpdatesState, rendererWindowInteractionProvider,
                    progressInfoFactory, rendererActiveDocumentObserver, settingsDataProvider)
            {
            }
        }
    }
}
