using System.Threading.Tasks;
using Eltador.Cad.Views;

namespace Eltador.Gui.Screenshot
{
    public static class CadViewSectionPlaneExtensions
    {
        /// <summary>
        /// The view's section planes as the one section plane an export takes: null when the view
        /// follows the global section planes, none when it has no plane, else its first plane.
        /// </summary>
        public static async Task<SectionPlane> GetSectionPlaneAsync(this ICadView view)
        {
            var viewSectionPlanes = await view.GetViewSectionPlanesAsync();
            if (viewSectionPlanes.UseGlobalSectionPlanes)
            {
                return null;
            }

            return viewSectionPlanes.SectionPlanes.Length == 0
                ? new NoSectionPlane()
                : new ExplicitSectionPlane { SectionPlane = viewSectionPlanes.SectionPlanes[0] };
        }
    }
}
