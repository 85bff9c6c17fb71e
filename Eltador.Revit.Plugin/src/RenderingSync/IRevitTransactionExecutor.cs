/*
 * Contract for building a RevitExportedWorld for a 3D view, either in full or by applying one
 * RevitTransaction to the current world, each reporting progress and accepting cancellation.
 */
using Autodesk.Revit.DB;
using System.Threading;

namespace Eltador.Revit.Plugin.RenderingSync
{
    public interface IRevitTransactionExecutor
    {
        RevitExportedWorld ExecuteFullUpdate(
            View3D targetView,
            ISynchronizedExportProgress exportProgress, CancellationToken cancellationToken);

        RevitExportedWorld ExecuteDiffTransaction(
            View3D targetView,
            RevitTransaction transaction,
            RevitExportedWorld currentWorld,
            ISynchronizedExportProgress exportProgress,
            CancellationToken cancellationToken);
        
    }
}
