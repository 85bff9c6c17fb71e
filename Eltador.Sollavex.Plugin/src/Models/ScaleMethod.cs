/*
 * Lists four scale modes, numbered 0 to 3, with None at zero.
 */
namespace Eltador.Sollavex.Plugin.Models
{
    public enum ScaleMethod
    {
        None = 0,
        Symmetric = 1,
        Asymmetric = 2,
        Height = 3
    }
}
