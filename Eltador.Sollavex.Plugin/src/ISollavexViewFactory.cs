/*
 * Creates a view in a document from a view entry.
 */
using Eltador.Cad.Documents;
using Eltador.Sollavex.Plugin.Models;

namespace Eltador.Sollavex.Plugin
{
    public interface ISollavexViewFactory
    {
        ISollavexView CreateView(ICadDocument document, ViewEntry viewEntry);
    }
}
