/*
 * Gives the two outcomes of an undo, with Ok at zero.
 */
namespace Eltador.Sollavex.Plugin.Models
{
    public enum UndoResult
    {
        Ok = 0,
        Cancel = 1
    }
}
