/*
 * Applies one batch of Rhino document changes to an export target. Materials go to an asset
 * writer. Lights, block definitions and top-level objects go into scene definitions through the
 * membership map, which also serves as the export target. Texture mappings, clipping planes and
 * layer visibility follow. Export runs these steps in a fixed order: render meshes are built
 * first, and block definitions are converted and cached before top-level objects, whose instance
 * conversion reads that same definition cache. Scene edits never change a definition in place:
 * each step clones it, edits the sub-instance array, and passes the old and new definitions to
 * ReplaceDefinition.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Practices.ObjectBuilder2;

using Rhino.DocObjects;

namespace Access
{
    public class DocumentChangeExporter
    {
        private readonly SceneExporter sceneExporter;

        private readonly MaterialExporter materialExporter;

        private readonly LightExporter lightExporter;

        private readonly ExportOptions exportOptions;

        /// <summary>
        /// Clipping planes are handled here rather than as root sub-instances. They are converted,
        /// removed by id, and have their visibility refreshed when layers change.
        /// </summary>
        private readonly ClippingPlaneRegistry clippingPlaneRegistry;

        /// <summary>
        /// Gives the path context used to convert materials, looked up from the document's path.
        /// </summary>
        private readonly IPrincipalSource principalSource;

        public DocumentChangeExporter(
            SceneExporter sceneExporter,
            MaterialExporter materialExporter,
            LightExporter lightExporter,
            ExportOptions exportOptions,
            ClippingPlaneRegistry clippingPlaneRegistry,
            IPrincipalSource principalSource)
        {
            this.sceneExporter = sceneExporter;
            this.materialExporter = materialExporter;
            this.lightExporter = lightExporter;
            this.exportOptions = exportOptions;
            this.principalSource = principalSource;
            this.clippingPlaneRegistry = clippingPlaneRegistry;
        }

        /// <summary>
        /// Texture mappings are collected only when the export options support that event. Every
        /// other step runs on each call.
        /// </summary>
        public void Export(SourceDocument source, IMembershipMap membershipMap, IAssetWriter assetWriter)
        {
            PrepareRenderMeshes(source);
            ExportMaterials(source, assetWriter);
            ExportLights(source, membershipMap);
            ExportDefinitions(source, membershipMap);
            ExportObjects(source, membershipMap);

            if (exportOptions.SupportsTextureMappingEvent)
            {
                ExportTextureMappings(source, membershipMap);
            }

            ExportClippingPlanes(source);
            ExportLayerVisibility(source, membershipMap);
        }

        private void ExportMaterials(SourceDocument source, IAssetWriter assetWriter)
        {
            IItemCollection<Material> materials = source.Materials;

            // Removals are applied before writes, so an id that is both removed and present in
            // Items ends up written.
            foreach (Guid guid in materials.RemovedIds)
            {
                assetWriter.RemoveMaterial(new ObjectId(guid));
            }

            // Looked up once per call and shared by every material in the batch.
            ExportPathContext pathContext = principalSource.FindPrincipal(source.Document.Path);

            foreach (Material material in materials.Items)
            {
                MaterialRecord materialRecord = materialExporter.ConvertMaterial(material, pathContext);
                assetWriter.WriteMaterial(new ObjectId(material.Id), materialRecord);
            }
        }

        private void ExportLights(SourceDocument source, IExportTarget target)
        {
            IItemCollection<LightObject> lights = source.Lights;
            // Returns early so that the container is not cloned and replaced when no light
            // changed.
            if (!lights.HasChanges)
            {
                return;
            }

            // All lights live as sub-instances of one special container definition.
            SceneDefinition container = target.GetDefinition(ObjectId.SpecialLightsContainer);
            SceneDefinition updated = container.Clone();

            // Nodes are dropped only by RemovedIds, while converted lights are appended. An
            // existing light therefore leaves no duplicate node only if its id also appears in
            // RemovedIds.
            var excludedIds = new HashSet<ObjectId>(lights.RemovedIds.Select(id => new ObjectId(id)));
            if (excludedIds.Count > 0)
            {
                updated.SubInstances = updated.SubInstances
                    .Where(node => !excludedIds.Contains(node.Id))
                    .ToArray();
            }

            List<LightObject> lightObjects = lights.Items.ToList();
            if (lightObjects.Count > 0)
            {
                // convert each light
                IEnumerable<SceneNode> converted = lightObjects
                    .Select(lightExporter.ConvertLight)
                    .Where(node => node != null);
                updated.SubInstances = updated.SubInstances.Concat(converted).ToArray();
            }

            target.ReplaceDefinition(container, updated);
        }

        private void ExportDefinitions(SourceDocument source, IExportTarget target)
        {
            IDefinitionCache definitionCache = target.GetDefinitionCache();

            // Each changed block definition is rebuilt from its objects and given the block's id.
            // It is stored in the definition cache so that later instance conversion in
            // ExportObjects resolves the new version, and only then replaces the old definition.
            foreach (InstanceDefinition def in source.Definitions.ChangedItems)
            {
                var defId = new ObjectId(def.Id);
                SceneDefinition existing = target.GetDefinition(defId);

                SceneDefinition set = sceneExporter.ConvertObjects(definitionCache, def.GetObjects());
                set.Id = defId;

                definitionCache[defId] = set;

                target.ReplaceDefinition(existing, set);
            }
        }

        private void ExportObjects(SourceDocument source, IExportTarget target)
        {
            IItemCollection<RhinoObject> objects = source.Objects;
            var removedIds = new HashSet<ObjectId>(objects.RemovedIds.Select(id => new ObjectId(id)));

            SceneDefinition root = target.RootInstance.Definition;

            List<SceneNode> newSubs = root.SubInstances.ToList();
            // The changed flag starts true only if at least one removed id matched a root
            // sub-instance.
            bool changed = newSubs.RemoveAll(node => removedIds.Contains(node.Id)) > 0;

            // Geometry that belongs to a block definition is handled by ExportDefinitions, so it
            // never becomes a root sub-instance.
            List<RhinoObject> instances = objects.Items
                .Where(it => !it.IsInstanceDefinitionGeometry)
                .ToList();

            IDefinitionCache definitionCache = target.GetDefinitionCache();

            foreach (RhinoObject rhObj in instances)
            {
                switch (rhObj)
                {
                    case InstanceObject io: // block instances can potentially contain meshes, so they go in as instances
                        {
                            SceneNode miWithSub = sceneExporter.ConvertInstanceObject(definitionCache, io);
                            newSubs.Add(miWithSub);
                            changed = true;
                            break;
                        }

                    default: // for all other render meshes (breps), we prebake the geometry
                        {
                            SceneNode mi = sceneExporter.ConvertObject(rhObj);

                            // A null result is skipped without setting changed.
                            if (mi == null)
                            {
                                // no geometry found on the render object (e.g. curves)
                                continue;
                            }

                            newSubs.Add(mi);
                            changed = true;
                            break;
                        }
                }
            }

            // The root is replaced only when a node was removed or added. For example, a batch
            // that only adds curves converts nothing and leaves the root untouched.
            if (changed)
            {
                SceneDefinition newDef = root.Clone();
                newDef.SubInstances = newSubs.ToArray();

                target.ReplaceDefinition(root, newDef);
            }
        }

        private void ExportClippingPlanes(SourceDocument source)
        {
            IItemCollection<RhinoObject> objects = source.Objects;

            var clips = objects.Items
                .Where(o => !o.IsInstanceDefinitionGeometry)
                .Where(o => o.ObjectType == ObjectType.ClipPlane);

            // Ids of planes converted in this pass. Any of them that also appear in RemovedIds are
            // kept rather than removed.
            var ids = new List<Guid>(); // of object which we converted

            foreach (ClippingPlaneObject co in clips.Cast<ClippingPlaneObject>())
            {
                clippingPlaneRegistry.ConvertClippingPlane(co);

                ids.Add(co.Id);
            }

            // remove unconverted clipping planes
            objects.RemovedIds
                .Where(it => !ids.Contains(it))
                .ForEach(id => clippingPlaneRegistry.RemoveClippingPlane(id, source.Document));
        }

        private void ExportTextureMappings(SourceDocument source, IMembershipMap membershipMap)
        {
            // Maps one id to an array of ids and is loaded into the membership map as is.
            Dictionary<Guid, Guid[]> mapping = sceneExporter.CollectTextureMappings(source.Document);

            membershipMap.LoadMemberships(mapping);
        }

        private void ExportLayerVisibility(SourceDocument source, IMembershipMap membershipMap)
        {
            // Runs only if some layer changed, but then visibility is read from every layer in the
            // document.
            if (!source.Layers.ChangedItems.Any())
            {
                return;
            }

            Dictionary<ObjectId, bool> layerVisibility = source.Document.Layers
                .ToDictionary(layer => new ObjectId(layer.Id), layer => layer.IsVisible);

            // Definitions and meshes pass through unchanged; only nodes can be replaced.
            membershipMap.TransformAll(
                definition => definition,
                node => ApplyLayerVisibility(node, layerVisibility),
                mesh => mesh);

            // Clipping planes keep their own visibility, so they are refreshed alongside the
            // nodes.
            clippingPlaneRegistry.RefreshVisibility(source.Document);
        }

        private static SceneNode ApplyLayerVisibility(SceneNode node, Dictionary<ObjectId, bool> layerVisibility)
        {
            bool visible;
            // The same node instance is returned when its layer is not in the map or its flag
            // already matches. Example: a node on layer L with IsLayerVisible true, where L is now
            // hidden, yields a clone with the flag set to false.
            if (!layerVisibility.TryGetValue(node.Layer, out visible) || node.IsLayerVisible == visible)
            {
                return node;
            }

            SceneNode updated = node.Clone();
            updated.IsLayerVisible = visible;
            return updated;
        }

        private static void PrepareRenderMeshes(SourceDocument source)
        {
            // With its second argument true, the Rhino call creates render meshes that are not
            // there yet. It is called for that effect, and its return value is discarded.
            RhinoObject.GetRenderMeshes(source.Objects.Items, true, false);
        }
    }
}
