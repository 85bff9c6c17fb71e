#nullable enable
using Autodesk.Revit.UI;
using Eltador.Revit.Plugin.Revit;
using Eltador.Revit.Plugin.UpdateLogic;

namespace Eltador.Revit.Plugin.Bootstrapping
{
    /// <summary>
    /// Activates the Revit.ini observer and forwards asset path changes to the current document.
    /// </summary>
    public class ListenToAssetPathChanges
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ListenToAssetPathChanges"/> class and subscribes to asset path changes.
        /// </summary>
        /// <param name="additionalRenderingAssetPaths">Source of the additional rendering asset paths.</param>
        /// <param name="application">The Autodesk provided <see cref="UIControlledApplication"/>.</param>
        /// <param name="iniObserver">Instance of <see cref="RevitIniObserver"/>.</param>
        /// <param name="documentObserver">Instance of <see cref="DocumentObserver"/>.</param>
        /// <param name="apiDispatcher">Instance of <see cref="IRevitApiDispatcher"/>.</param>
        /// <param name="logger">The current logger to log unhandled exceptions.</param>
        public ListenToAssetPathChanges(
            IAdditionalRenderingAssetPaths additionalRenderingAssetPaths,
            UIControlledApplication application,
            RevitIniObserver iniObserver,
            DocumentObserver documentObserver,
            IRevitApiDispatcher apiDispatcher,
            ILogger logger)
        {
            // The observer is activated with the running Revit version name, so it follows the ini
            // file of that version.
            iniObserver.Activate(application.ControlledApplication.VersionName);
            // The change event can arrive off the Revit API thread, so the update is dispatched to
            // it. The task is not awaited, and faults are only logged so they do not go
            // unobserved.
            additionalRenderingAssetPaths.Changed += delegate { apiDispatcher.InvokeAsync(documentObserver.SendOrUpdateAssetPathsToCurrentDocumentAsync, DispatchSource.External).ContinueWithExceptionLogging(logger); };
        }
    }
}
