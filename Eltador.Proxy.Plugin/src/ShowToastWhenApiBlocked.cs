/*
 * Shows a toast while CAD API access is blocked and hides it again once access returns. One toast
 * is built in the constructor, opened and closed by two environment events, and disposed along
 * with this object.
 */
using System.IO;
using Eltador.Cad;
using Eltador.Core.Gui;
using Eltador.IO;
using ArchicadLoc = Eltador.Localization.Archicad;
using RevitLoc = Eltador.Localization.Revit;

namespace Eltador.Proxy.Plugin
{
    public class ShowToastWhenApiBlocked : Disposable
    {
        public ShowToastWhenApiBlocked(ICadEnvironment environment, IApplicationDirectories applicationDirectories)
        {
            var resourcePath = Path.Combine(applicationDirectories.RootPath, "Resources", "eltador.ico");

            // The lambdas capture _toast, so both events just open or close the same toast.
            _toast = new Toast("Eltador - Revit", RevitLoc.Threading_ApiBlocked_Body,
                resourcePath, 5000);

            // Each blocked notice reopens the same toast, with no throttling between notices.
            environment.BlockedApiAccessDetected += (sender, args) => { _toast.IsOpen = true; };
            environment.ApiAccessAvailable += (sender, args) => { _toast.IsOpen = false; };
        }

        private readonly Toast _toast;

        protected override void Dispose(bool disposing)
        {
            // Only the toast is disposed; both event handlers stay subscribed to the environment.
            _toast.Dispose();
        }
    }
}
