/*
 * Describes the Revit host to the shared CadEnvironment base: the brand name, a version string,
 * and the handle of the main window. The version joins the running Revit's VersionName and
 * VersionBuild with a single space. The handle is fixed in the constructor and returned unchanged
 * by GetHostWindowHandle. It comes from a MainWindowHandle property on UIControlledApplication
 * when one exists, and otherwise from the process main window handle in WindowHandles.
 */
using Autodesk.Revit.UI;
using Eltador.Cad;
using Eltador.Localization;
using Eltador.Threading;
using System;
using System.Reflection;

namespace Eltador.Revit.Plugin
{
    public sealed class RevitEnvironment : CadEnvironment
    {
        private readonly IntPtr _hostWindowHandle;

        public override HostCad HostCad => HostCad.Revit;

        public override string HostBrandName => Constants.Revit.BrandName;

        public override string HostVersion { get; }

        public RevitEnvironment(ICadDispatcher dispatcher,
                                ILogger logger,
                                WindowHandles windowHandles,
                                UIControlledApplication uiControlledApplication)
            : base(dispatcher, logger)
        {
            // Looking the property up by name avoids a compile-time reference to it. GetProperty
            // returns null when the type has no public property with that name, which selects the
            // fallback branch.
            var uiControlledApplicationMainWindowHandleProperty =
                uiControlledApplication.GetType().GetProperty("MainWindowHandle");
            if (uiControlledApplicationMainWindowHandleProperty != null)
            {
                _hostWindowHandle = (IntPtr)uiControlledApplicationMainWindowHandleProperty.GetValue(uiControlledApplication);
            }
            else
            {
                _hostWindowHandle = windowHandles.ProcessMainWindowHandle;
            }

            var controlledApplication = uiControlledApplication.ControlledApplication;
            HostVersion = controlledApplication.VersionName + " " + controlledApplication.VersionBuild;
        }

        public override IntPtr GetHostWindowHandle()
        {
            return _hostWindowHandle;
        }
    }
}
