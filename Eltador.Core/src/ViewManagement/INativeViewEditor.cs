using System.Threading.Tasks;
using Eltador.Cad.Documents;
using Eltador.Cad.Views;
using Eltador.EltadorViews;

namespace Eltador.ViewManagement
{
    public interface INativeViewEditor
    {
        /// <summary>
        /// Returns a static <see cref="ViewNameValidationResult"/> value representing the view validation state.
        /// This can be used to quickly determine if the name supplied is valid for creating a native cad view.
        /// </summary>
        Task<ViewNameValidationResult> ValidateViewNameAsync(string name);
    }
}
