using Eltador.Cad.Documents;
using Eltador.Cad.Views;
using Eltador.RendererApi;
using System.ComponentModel;
using System.Threading.Tasks;

namespace Eltador.ViewManagement
{
    public interface INativeViewCreator : INotifyPropertyChanged
    {
        /// <summary>
        /// True when the cad API has support for creating views natively inside the model.
        /// </summary>
        bool CadSupportsApiViewCreation { get; }

        /// <summary>
        /// True when views can currently be created natively inking the model.
        /// Currently equivalent to <code>CadSupportsApiViewCreation</code>
        /// </summary>
        bool CanCreateView { get; }

        /// <summary>
        /// Check a name with this before calling CreateViewAsync.
        /// </summary>
        Task<ViewNameValidationResult> ValidateViewNameAsync(string name);

        /// <summary>
        /// Attempts to create a native view inside the model if possible otherwise does nothing
        /// </summary>
        Task CreateViewAsync(string viewName, EltadorAPI.CameraParams camera, EltadorAPI.TimeData date);
    }
}
