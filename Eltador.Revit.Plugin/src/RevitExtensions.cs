using Autodesk.Revit.UI;
using System;
using System.Linq;

namespace Eltador.Revit.Plugin
{
    public static class RevitExtensions
    {
        /// <summary>
        /// Single throws unless exactly one EltadorRevitPlugin is among the loaded applications.
        /// </summary>
        public static IServiceProvider GetContainer(this UIControlledApplication application)
        {
            return application.LoadedApplications.OfType<EltadorRevitPlugin>().Single().Container;
        }

        public static IServiceProvider GetContainer(this UIApplication application)
        {
            return application.LoadedApplications.OfType<EltadorRevitPlugin>().Single().Container;
        }
    }
}
