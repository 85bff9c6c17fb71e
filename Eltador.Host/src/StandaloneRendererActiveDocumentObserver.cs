using System.ComponentModel;
using Eltador.Cad.Documents;
using Eltador.Renderer;

namespace Eltador.Host
{
    /// <summary>
    /// The renderer never shows a CAD document here: Source is null and known to stay inaccessible.
    /// </summary>
    public class StandaloneRendererActiveDocumentObserver : IRendererActiveDocumentObserver
    {
        public ICadDocument Source => null;

        public bool? IsSourceAccessible => false;

        public event PropertyChangedEventHandler PropertyChanged
        {
            add { }
            remove { }
        }
    }
}
