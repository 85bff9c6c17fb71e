/*
 * Ribbon button widths with the explicit values 10, 16 and 24.
 */
namespace Eltador.Revit.Plugin.Ribbon
{
    public enum ButtonWidth
    {
        Short = 10,
        Normal = 16,
        Wide = 24
    }
}
