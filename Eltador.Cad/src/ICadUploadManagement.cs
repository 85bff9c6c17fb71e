namespace Eltador.Cad;

/// <summary>
/// The CAD command which opens the upload management dialog.
/// </summary>
public interface ICadUploadManagement
{
    /// <summary>
    /// Raised when a CAD command asks Eltador to open the upload management dialog.
    /// </summary>
    event EventHandler<AsyncEventArgs>? OpenUploadManagementDialogRequested;
}
