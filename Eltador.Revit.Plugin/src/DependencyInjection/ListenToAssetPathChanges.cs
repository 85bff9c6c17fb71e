/*
 * Sets up asset-path change handling entirely in its constructor, so resolving the class is what
 * wires it: the ini observer is activated for the running Revit version, and each Changed event of
 * the asset paths triggers a document-information resend.
 */
using Autodesk.Revit.UI;
using Eltador.Revit.Plugin.RenderingSync;
using Eltador.Async;
using Eltador.Threading;
using Eltador.Revit.Plugin.RenderingSync.Message;

namespace Eltador.Revit.Plugin.DependencyInjection
{
  public class ListenToAssetPathChanges 
  {
    public ListenToAssetPathChanges(
      IAdditionalRenderingAssetPaths additionalRenderingAssetPaths, 
      UIControlledApplication application, 
      RevitIniObserver iniObserver,
      IDocumentObserver documentObserver,
      ICadDispatcher dispatcher,
      ILogger logger)
    {
      iniObserver.Activate(application.ControlledApplication.VersionName);

      additionalRenderingAssetPaths.Changed += (sender, args) =>
      {
        // The handler does not wait; the dispatched task goes to FireAndForget, and any exception
        // it reports is logged.
        dispatcher.InvokeAsync(() =>
        {
          documentObserver.SendDocumentInformation(DocumentMessageReason.AssetPathsChanged, logger);
        }, DispatchSource.External).FireAndForget(e => logger.LogException(e));
      };
    }
  }
}
