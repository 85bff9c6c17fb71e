namespace Eltador.Cad;

/// <summary>
/// The CAD command which opens the general settings dialog.
/// </summary>
public interface ICadSettings
{
    /// <summary>
    /// Raised when a CAD command asks Eltador to open the general settings dialog.
    /// </summary>
    event EventHandler<AsyncEventArgs>? OpenGeneralSettingsDialogRequested;
}
