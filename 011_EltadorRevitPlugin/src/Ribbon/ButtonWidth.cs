/*
 * Three named button widths, each mapped to a fixed integer value.
 */
namespace Eltador.Revit.Plugin.Ribbon
{
    public enum ButtonWidth
    {
        Short = 10,
        Normal = 16,
        Wide = 24,
    }
}
