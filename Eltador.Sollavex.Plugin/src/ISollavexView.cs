using Eltador.Cad.Views;
using Eltador.Sollavex.Plugin.Models;

namespace Eltador.Sollavex.Plugin
{
    /// <summary>
    /// A host view: the entry last read from the host, swapped when the host changes the view.
    /// </summary>
    public interface ISollavexView : ICadView
    {
        ViewEntry ViewEntry { get; set; }
    }
}
