namespace Eltador.Cad;

/// <summary>
/// The CAD command which opens the about dialog.
/// </summary>
public interface ICadAboutDialog
{
    /// <summary>
    /// Raised when a CAD command asks Eltador to open the about dialog.
    /// </summary>
    event EventHandler<AsyncEventArgs>? OpenAboutDialogRequested;
}
