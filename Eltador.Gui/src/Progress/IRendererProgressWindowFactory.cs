using System;
using System.Threading.Tasks;

namespace Eltador.Gui.Progress
{
    /// <summary>
    /// Progress of a renderer operation: shown in the renderer's window, with the CAD blocked until
    /// it ends.
    /// </summary>
    public interface IRendererProgressWindowFactory
    {
        /// <summary>
        /// Raised when the CAD is no longer blocked.
        /// </summary>
        event EventHandler CadUnblocked;

        void BlockCad(IProgressInfo progressInfo);

        Task BlockCadAsync(IProgressInfo progressInfo);

        void ShowProgress(IProgressInfo progressInfo);
    }
}
