/*
 * Defines the two grouping choices, by project or by date, for panoramas.
 */
namespace Eltador.Gui.Panorama
{
    public enum PanoramaGrouping
    {
        ByProject,
        ByDate
    }
}
