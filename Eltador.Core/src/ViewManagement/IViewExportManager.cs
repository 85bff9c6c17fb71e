using Eltador.Cad.Views;
using Eltador.Renderer;
using System.ComponentModel;
using System.Threading.Tasks;

namespace Eltador.ViewManagement
{
    /// <summary>
    /// Interface for encapsulating the process of exporting a view to the renderer and updating properties regarding the progress of this process
    /// </summary>
    public interface IViewExportManager : INotifyPropertyChanged
    {
        /// <summary>
        /// Flag that indicates if a view export is currently in progress
        /// </summary>
        bool IsExportInProgress { get; }

        /// <summary>
        /// Flag that indicates if the renderer camera is currently updating
        /// </summary>
        bool IsCameraUpdateInProgress { get; }

        /// <summary>
        /// Starts exporting the supplied view to the renderer and resolves when the export has finished.
        /// Throws if there has been a fatal error or the export has been cancelled.
        /// </summary>
        /// <param name="view">Cad specific view implementation</param>
        Task ExportViewAsync(ICadView view);

        /// <summary>
        /// Starts exporting the supplied view to the renderer and resolves when the export has finished and the view transition is finished.
        /// Throws if there has been a fatal error or the export has been cancelled.
        /// </summary>
        /// <param name="view">Cad specific view implementation</param>
        Task<SetCameraResult> ExportViewAsyncAndAwaitCameraTransitionAsync(ICadView view);
    }
}
