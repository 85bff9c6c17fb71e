/*
 * Describes the running Revit host to the shared CadEnvironment base: the host kind, the brand
 * name, two version forms and the main window handle. All values are computed once in the
 * constructor. The window handle is read by reflection from UIControlledApplication's
 * MainWindowHandle property when that property exists, and otherwise comes from the process main
 * window handle supplied by WindowHandles.
 */
using System;
using System.Reflection;
using Autodesk.Revit.UI;
using Eltador.Cad;
using Eltador.Threading;

namespace Eltador.Revit.Plugin
{
    public sealed class RevitEnvironment : CadEnvironment
    {
        private readonly IntPtr _hostWindowHandle;

        public override HostCad HostCad => HostCad.Revit;

        public override string HostBrandName => Constants.Revit.BrandName;
        
        public string HostVersion { get; }

        public override CadVersion SemanticHostVersion { get; }
        
        public RevitEnvironment(
            ICadDispatcher dispatcher,
            ILogger logger,
            WindowHandles windowHandles,
            UIControlledApplication uiControlledApplication)
            : base(dispatcher, logger)
        {
            // Not all Revit versions have a MainWindowHandle property:
            PropertyInfo? mainWindowHandleProperty = uiControlledApplication.GetType().GetProperty("MainWindowHandle");
            
            // GetProperty returns null when the property does not exist, which selects the
            // fallback. When the property exists, its boxed value is unboxed to IntPtr.
            _hostWindowHandle = mainWindowHandleProperty != null
                ? (IntPtr) mainWindowHandleProperty.GetValue(uiControlledApplication)
                : windowHandles.ProcessMainWindowHandle;

            // Autodesk.Revit.DB.Version is not fully-featured, so we have to use ControlledApplication instead:
            Autodesk.Revit.ApplicationServices.ControlledApplication application = uiControlledApplication.ControlledApplication;
            // A readable string joining the version name and build with a space.
            // SemanticHostVersion below instead uses the version number and build, which gives a
            // value that can be compared.
            HostVersion = application.VersionName + " " + application.VersionBuild;
            SemanticHostVersion = new RevitCadVersion(application.VersionNumber, application.VersionBuild);
        }

        /// <summary>
        /// Returns the handle captured at construction; it is not read again if the window changes
        /// later.
        /// </summary>
        public override IntPtr GetHostWindowHandle() =>  _hostWindowHandle;
    }
}
