using System.Windows;

namespace Eltador.Gui.Collaboration
{
    /// <summary>
    /// Provides methods to manage the collaboration dialogs.
    /// </summary>
    public interface ICollaborationDialogProvider
    {
        /// <summary>
        /// Shows a message box, informing the user that saving is not possible.
        /// </summary>
        void ShowUnableToSaveMessageBox();

        /// <summary>
        /// Opens the model save confirmation dialog.
        /// </summary>
        /// <returns>The result of saving.</returns>
        bool? ShowSaveConfirmationDialog();

        /// <summary>
        /// Opens the delete confirmation dialog.
        /// </summary>
        /// <returns>The result of deleting.</returns>
        bool ShowDeleteConfirmationDialog();

        /// <summary>
        /// Opens the import confirmation dialog.
        /// </summary>
        /// <returns>The result of importing.</returns>
        bool ShowImportConfirmationDialog();

        /// <summary>
        /// Shows a message box with the given message and title.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="title">The title.</param>
        /// <param name="image">The image.</param>
        void ShowMessage(string message, string title = null, MessageBoxImage image = MessageBoxImage.None);

        /// <summary>
        /// Shows an error message box.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="title">The title.</param>
        void ShowError(string message, string title = null);

        /// <summary>
        /// Opens the Settings Window for Collaboration.
        /// </summary>
        /// <param name="viewModel">The view model.</param>
        /// <returns>Returns a bool if the settings has change, otherwise null.</returns>
        bool? OpenSettingsWindow(CollaborationSettingsViewModel viewModel);

        /// <summary>
        /// Handles behavior on Importer Window Exit.
        /// </summary>
        void HandleOnParentExitRequested();
    }
}
