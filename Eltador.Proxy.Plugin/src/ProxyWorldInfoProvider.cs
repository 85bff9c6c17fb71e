/*
 * Builds world information for a CAD view by exporting its world while reporting progress,
 * converting the snapshot into an exported world, and loading its geometry into a modifiable tree
 * paired with its materials.
 */
using System.Threading.Tasks;
using Eltador.Cad.Views;

namespace Eltador.Proxy.Plugin
{
    public class ProxyWorldInfoProvider : Eltador.WorldExport.IWorldInfoProvider
    {
        private readonly ExportProgress _exportProgress;

        public ProxyWorldInfoProvider(ExportProgress exportProgress)
        {
            _exportProgress = exportProgress;
        }

        public async Task<Eltador.WorldExport.WorldInfo> GetWorldInfoAsync(ICadView view)
        {
            _exportProgress.Start();

            Cad.ExportedWorld.ExportedWorld exportedWorld;
            // Finish runs in the finally block so progress is closed even if the export or
            // conversion throws; the exception then propagates and no world info is built.
            try
            {
                exportedWorld = Cad.FlatWorld.FlatWorldConverterToExportedWorld.CreateWorld(
                    await (await view.ExportWorldAsync(_exportProgress)).GetWorldSnapshotAsync());
            }
            finally
            {
                _exportProgress.Finish();
            }

            var modifiableWorldTree = new Eltador.WorldExport.ModifiableWorldTree();
            modifiableWorldTree.Set(exportedWorld.Geometry);

            return new Eltador.WorldExport.WorldInfo(modifiableWorldTree, exportedWorld.Materials);
        }
    }
}
