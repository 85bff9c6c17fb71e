namespace Eltador.Cad;

/// <summary>
/// Receives the progress of an export into the renderer.
/// </summary>
public interface IExportProgress : IAsyncDisposable
{
    /// <summary>
    /// Reports the current progress of the export.
    /// </summary>
    Task ReportProgressAsync(ProgressInfo progress);
}
