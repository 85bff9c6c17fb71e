/*
 * Three display modes with implicit values Percentage = 0, Fraction = 1 and Indeterminate = 2.
 */
namespace Eltador.Gui
{
    public enum ProgressMode
    {
        Percentage,

        Fraction,

        Indeterminate
    }
}
