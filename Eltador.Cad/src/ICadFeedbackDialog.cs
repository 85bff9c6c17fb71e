namespace Eltador.Cad;

/// <summary>
/// The CAD command which opens the feedback dialog.
/// </summary>
public interface ICadFeedbackDialog
{
    /// <summary>
    /// Raised when a CAD command asks Eltador to open the feedback dialog.
    /// </summary>
    event EventHandler<AsyncEventArgs>? OpenFeedbackDialogRequested;
}
