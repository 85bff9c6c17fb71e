using System.Linq;
using Autodesk.Revit.UI;
using Unity;

namespace Eltador.Revit.Plugin
{
    /// <summary>
    /// Extension methods for Revit <see cref="UIApplication"/> and <see cref="UIControlledApplication"/>.
    /// </summary>
    public static class RevitExtensions
    {
        /// <summary>
        /// Gets the Unity container from the <see cref="UIControlledApplication"/>.
        /// </summary>
        /// <param name="application">The <see cref="UIControlledApplication"/>.</param>
        /// <returns>The <see cref="IUnityContainer"/> of the eltador plugin.</returns>
        public static IUnityContainer GetContainer(this UIControlledApplication application)
        {
            // Single throws unless exactly one plugin instance is loaded.
            return application.LoadedApplications.OfType<EltadorRevitPlugin>().Single().Container;
        }

        /// <summary>
        /// Gets the Unity container from the <see cref="UIApplication"/>.
        /// </summary>
        /// <param name="application">The <see cref="UIApplication"/>.</param>
        /// <returns>The <see cref="IUnityContainer"/> of the eltador plugin.</returns>
        public static IUnityContainer GetContainer(this UIApplication application)
        {
            return application.LoadedApplications.OfType<EltadorRevitPlugin>().Single().Container;
        }
    }
}
