using System.Threading.Tasks;

using Eltador.Async;
using Eltador.Gui.AboutBox.LicenseAcknowledgement;
using Eltador.Localization;

using Unity;

namespace Eltador.Gui.AboutBox
{
    /// <summary>
    /// Provides data and functionality for the about window.
    /// </summary>
    public class AboutViewModel : ObservableObject
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AboutViewModel"/> class.
        /// </summary>
        /// <param name="autoUpdater">The <see cref="AutoUpdater"/> instance.</param>
        /// <param name="hostVersionReader">Provides host CAD version reference.</param>
        /// <param name="windowManager">Used to allow showing modal dialogs.</param>
        /// <param name="acknowledgementWindowFactory">Constructs the license acknowledgement dialog. </param>
        public AboutViewModel(
            AutoUpdater autoUpdater,
            IHostVersionReader hostVersionReader,
            IModalDialogManager windowManager,
            LicenseAcknowledgementWindowFactory acknowledgementWindowFactory)
        {
            _autoUpdater = autoUpdater;
            _hostVersionReader = hostVersionReader;
            _windowManager = windowManager;
            _acknowledgementWindowFactory = acknowledgementWindowFactory;
        }

        /// <summary>
        /// Gets or sets the <see cref="IInteractionProvider"/> used by this
        /// instance.
        /// </summary>
        /// <value>The interaction provider.</value>
        [Dependency]
        public IInteractionProvider InteractionProvider { get; set; }

        /// <summary>
        /// Gets or sets the <see cref="IAboutDataProvider"/> to access
        /// information about components including license information.
        /// </summary>
        /// <value>The about data provider.</value>
        [Dependency]
        public IAboutDataProvider AboutData { get; set; }

        /// <summary>
        /// Gets the window title containing the host application's name.
        /// </summary>
        /// <value>The window title.</value>
        public string WindowTitle
        {
            get
            {
                // The localized title is a format string whose first placeholder receives the host
                // application's name.
                return string.Format(
                    Miscellaneous.About_Title,
                    this._hostVersionReader.HostName);
            }
        }

        /// <summary>
        /// Starts an explicit check for a new version. Errors are reported
        /// to the user.
        /// </summary>
        public void HyperlinkCheckForNewVersion()
        {
            // The check runs without awaiting so the UI is not blocked; any exception is shown to
            // the user with its message.
            RunExplicitAsync().FireAndForget(e =>
            {
                InteractionProvider.RequestAcknowledgment(Miscellaneous.VersionCheck_ErrorTitle, e.Message);
            }, true);
        }

        public void ShowLicenseAcknowledgementDialog()
        {
            // Modal dialogs must be explicitly allowed by the manager; disposing the scope when
            // the dialog closes restores the previous state.
            using (_windowManager.AllowModalDialog())
            {
                _acknowledgementWindowFactory.ShowDialog();
            }
        }

        private async Task RunExplicitAsync()
        {
            // A false result is reported to the user with the version check message instead of
            // being ignored.
            if(!await _autoUpdater.RunExplicitAsync())
            {
                InteractionProvider.RequestAcknowledgment(Miscellaneous.VersionCheck_Title,
                    Miscellaneous.VersionCheck_Message);
            }
        }

        private readonly AutoUpdater _autoUpdater;

        /// <summary>
        /// Provides host CAD version reference.
        /// </summary>
        private readonly IHostVersionReader _hostVersionReader;

        /// <summary>
        /// Used to allow showing modal dialogs.
        /// </summary>
        private readonly IModalDialogManager _windowManager;

        /// <summary>
        /// Factory used to construct license acknowledgement dialog.
        /// </summary>
        private readonly LicenseAcknowledgementWindowFactory _acknowledgementWindowFactory;

    }
}
