/*
 * Tells a single view apart from multiple views, as 0 and 1.
 */
namespace Eltador.Sollavex.Plugin.Models
{
    public enum MultiViewState
    {
        SingleView = 0,
        MultiView = 1
    }
}
