/*
 * Holds the viewport context from which the screenshot command reads its document and view name,
 * storing each new value through the ObservableObject base's SetProperty.
 */
using Eltador.Cad.RenderingSync;

namespace Eltador.Proxy.Plugin
{
    public class ViewportContextProvider : ObservableObject
    {
        private ViewportContext _context;

        public ViewportContext Context
        {
            get => _context;
            set => SetProperty(ref _context, value);
        }
    }
}
