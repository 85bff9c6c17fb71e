/*
 * Rebuilds the children of the cached scene's special Skatter container from the host model, then
 * reapplies materials. Both methods find that container among the root instance's sub-instances
 * and collect fresh instances through the exporter. Each then swaps a writable copy of the
 * container definition into the cache. A reload replaces every child, while a merge replaces only
 * the children whose definition matches one key. Both return early when no root instance is
 * cached.
 */
using System.Linq;
using System.Threading;

namespace LightEditing
{
    public class SceneInstanceSync : SyncHandlerBase
    {
        private readonly ILogger logger;
        private readonly IMaterialLibrary materialLibrary;
        private readonly ISceneUpdater sceneUpdater;
        private readonly SceneExporter sceneExporter;
        private readonly ToolHost toolHost;
        private readonly ExportContext rootInstanceCache;

        public SceneInstanceSync(ILogger logger, ToolHost toolHost, ExportContext rootInstanceCache, IMaterialLibrary materialLibrary, ISceneUpdater sceneUpdater, SceneExporter sceneExporter)
        {
            this.logger = logger;
            this.toolHost = toolHost;
            this.rootInstanceCache = rootInstanceCache;
            this.materialLibrary = materialLibrary;
            this.sceneUpdater = sceneUpdater;
            this.sceneExporter = sceneExporter;
        }

        public void ReloadSceneInstances()
        {
            Log.LogMessage(logger, "EntityMovingHandler::OnTransformationFinished()");

            // Without a cached root there is no exported scene to patch.
            if (rootInstanceCache.RootInstance == null)
            {
                return;
            }

            // Single requires exactly one sub-instance matching the special container key; none or
            // several throws InvalidOperationException.
            var skatterContainer = rootInstanceCache.RootInstance.Definition.SubInstances.Single(x => MaterialKey.IsEqual(x.Id, MaterialKey.SpecialSkatterContainer)).Definition;
            var movedSkatterInstances = sceneExporter.CollectInstances(toolHost.ApiInstance, rootInstanceCache.GetRootEntity(), CancellationToken.None);

            // The original definition is passed to SetDefinition as the entry to replace, so it
            // must stay unmodified.
            var newSkatterContainer = skatterContainer.AsWriteable();
            newSkatterContainer.SubInstances = movedSkatterInstances;
            rootInstanceCache.SetDefinition(skatterContainer, newSkatterContainer);

            // Materials are reapplied after the swap so they see the new instance set.
            sceneUpdater.UpdateMaterialsOnMove(rootInstanceCache.RootInstance, materialLibrary.AllMaterials);
        }

        public void MergeSubInstance(ElementId definitionId, string itemName, EntityKey modelDefinition)
        {
            Log.LogInfo(logger, string.Format("{0}:OnSkatterItemPlaced {1} ({2}). Clearing cache.", modelDefinition, definitionId, itemName));

            if (rootInstanceCache.RootInstance == null)
            {
                return;
            }

            // The key must be a SketchupEntity; any other type throws InvalidCastException here.
            ElementId targetId = ((SketchupEntity)modelDefinition).Id;
            var skatterContainer = rootInstanceCache.RootInstance.Definition.SubInstances.Single(x => MaterialKey.IsEqual(x.Id, MaterialKey.SpecialSkatterContainer)).Definition;
            var skatterInstances = sceneExporter.CollectInstancesForKey(toolHost.ApiInstance, rootInstanceCache.GetRootEntity(), modelDefinition, CancellationToken.None);

            var writableRootDefinition = skatterContainer.AsWriteable();
            // Children whose definition differs from the target stay in order, and the freshly
            // collected ones are appended. For example, children with definitions A, B, B and
            // target B keep A, then add the new B instances.
            writableRootDefinition.SubInstances = skatterContainer.SubInstances.Where(x => MaterialKey.IsNotEqual(x.Definition.Id, new MaterialKey(targetId))).Concat(skatterInstances).ToArray();
            rootInstanceCache.SetDefinition(skatterContainer, writableRootDefinition);

            sceneUpdater.UpdateMaterialsOnMove(rootInstanceCache.RootInstance, materialLibrary.AllMaterials);
        }
    }
}
