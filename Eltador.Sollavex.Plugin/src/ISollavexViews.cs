using System.Threading.Tasks;
using Eltador.Cad.Views;

namespace Eltador.Sollavex.Plugin
{
    /// <summary>
    /// The host's views; a view change noticed elsewhere (e.g. by the render queue) is raised
    /// through here.
    /// </summary>
    public interface ISollavexViews : ICadViews
    {
        Task RaiseViewChangedEventAsync(ViewChangedEventArgs viewChangedEventArgs);
    }
}
