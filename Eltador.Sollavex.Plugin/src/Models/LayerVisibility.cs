/*
 * Gives the three visibility levels a layer can have, numbered 0 to 2.
 */
namespace Eltador.Sollavex.Plugin.Models
{
    public enum LayerVisibility
    {
        Invisible = 0,
        Grayed = 1,
        Visible = 2
    }
}
