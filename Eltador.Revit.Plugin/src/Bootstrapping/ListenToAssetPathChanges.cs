/*
 * Keeps the active Revit document in step with rendering asset path changes. The constructor
 * activates the ini observer for the running Revit version and then subscribes to Changed. On each
 * change it dispatches work that opens a transaction on the active document, lets DocumentObserver
 * sanitize it, and commits.
 */
using Autodesk.Revit.UI;
using Eltador.Threading;
using Eltador.Revit.Plugin.Configuration;
using Eltador.Revit.Plugin.Revit;
using Eltador.Revit.Plugin.UpdateLogic;

namespace Eltador.Revit.Plugin.Bootstrapping
{
   public class ListenToAssetPathChanges
   {
      public ListenToAssetPathChanges(IAdditionalRenderingAssetPaths additionalRenderingAssetPaths, UIControlledApplication application,
                                      RevitIniObserver iniObserver, DocumentObserver documentObserver, ICadDispatcher dispatcher, ILogger logger)
      {
         iniObserver.Activate(application.ControlledApplication.VersionName);
         additionalRenderingAssetPaths.Changed += (_, _) =>
         {
            // The returned task is discarded, so failures surface only through LogAndHandle.
            _ = dispatcher.RunAsync(() =>
            {
               using (var tr = new SafeTransaction(documentObserver.ActiveDocument, Resources.UpdateScenePaths_Name))
               {
                  documentObserver.SanitizeTransaction(tr);
                  tr.Commit();
               }
            }).LogAndHandle(logger, dispatcher);
         };
      }
   }
}
