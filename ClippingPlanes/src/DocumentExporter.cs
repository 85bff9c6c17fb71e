/*
 * Writes a document's change set into a renderer scene. Materials are rewritten through a writer.
 * Lights, block definitions and top-level objects are rebuilt as sub-instances and swapped in with
 * AddInstance(old, new). Texture mappings, clipping planes and layer visibility are applied
 * afterwards. Export runs these steps in a fixed order, and the block and object steps share the
 * scene cache that the scope returns. Clipping-plane activation and the active-plane refresh are
 * handed to the document listener.
 */
using Microsoft.Practices.ObjectBuilder2;
using Rhino;
using Rhino.DocObjects;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ClippingPlanes
{
    /// <summary>
    /// Converts the contents of a Rhino document into renderer-specific scene structures.
    /// </summary>
    public class DocumentExporter
    {
        #region fields

        private readonly SceneTransform _sceneTransform;
        private readonly MaterialExporter _materialExporter;
        private readonly LightExporter _lightExporter;
        private readonly HostCapabilities _hostCapabilities;
        private readonly IRhinoDocumentListener _documentListener;
        private readonly INormalizerProvider _normalizerProvider;

        #endregion

        #region constructor

        public DocumentExporter(
            SceneTransform sceneTransform,
            MaterialExporter materialExporter,
            LightExporter lightExporter,
            HostCapabilities hostCapabilities,
            IRhinoDocumentListener documentListener,
            INormalizerProvider normalizerProvider
        ) {
            _sceneTransform = sceneTransform;
            _materialExporter = materialExporter;
            _lightExporter = lightExporter;
            _hostCapabilities = hostCapabilities;
            _normalizerProvider = normalizerProvider;
            _documentListener = documentListener;
        }

        #endregion

        #region methods

        /// <summary>
        /// The same sceneAccess is cast to ExportScope for the light, block and object steps, so
        /// callers must pass an ExportScope or those casts throw InvalidCastException. Layer
        /// visibility runs last, so it sees the instances added by the earlier steps.
        /// </summary>
        public void Export(DocumentContents document, IIdentityMap sceneAccess, MaterialWriter writer) {
            PreProcessMeshing(document);

            AddMaterials(document, writer);
            AddLights(document, (ExportScope)sceneAccess);
            AddBlocks(document, (ExportScope)sceneAccess);
            AddRhinoObjects(document, (ExportScope)sceneAccess);

            // Texture mappings are loaded only when the host reports support for the mapping
            // event; otherwise this step is skipped.
            if (_hostCapabilities.SupportsTextureMappingEvent) {
                AddTextureMappings(document, sceneAccess);
            }

            AddClippingPlanes(document);
            AddDefaultLayerSettings(document, sceneAccess);
        }

        private static void PreProcessMeshing(DocumentContents document) {
            var meshes = RhinoObject.GetRenderMeshes(document.Objects.AllEntries, true, false);
        }

        private void AddMaterials(DocumentContents document, MaterialWriter writer) {
            var materials = document.Materials;

            // Every changed material id is removed from the writer first. Each entry is then
            // converted and written again under the same key, so a key listed without an entry
            // ends up removed.
            foreach (var materialId in materials.AllKeys) {
                writer.RemoveMaterial(new MaterialKey(materialId));
            }

            // One normalizer, chosen by the document's file path, is shared by all materials in
            // this pass.
            var normalizer = _normalizerProvider.GetNormalizer(document.Document.Path);

            foreach (var material in materials.AllEntries) {
                var materialEntry = _materialExporter.ConvertMaterial(material, normalizer);
                writer.SetMaterial(new MaterialKey(material.Id), materialEntry);
            }
        }

        private void AddLights(DocumentContents document, ExportScope sceneAccess) {
            var lights = document.Lights;

            if (!lights.HasEntries) {
                return;
            }

            // Lights live as sub-instances of a special container instance. The fetched original
            // is kept so AddInstance can replace it with the edited clone.
            var rootInstance = sceneAccess.GetInstanceById(MaterialKey.SpecialLightsContainer);
            var rootLightInstanceDefinition = rootInstance.Clone();
            
            var lightIds = new HashSet<MaterialKey>(lights.AllKeys.Select(x => new MaterialKey(x)));
            if (lightIds.Count > 0) {
                // Existing children whose ids match changed light keys are dropped. For example,
                // with keys {A,B} and children [A,C], only C remains before the lights are
                // re-exported.
                rootLightInstanceDefinition.SubInstances = rootLightInstanceDefinition.SubInstances.Where(instance => !lightIds.Contains(instance.Id)).ToArray();
            }
            
            var lightsInternal = lights.AllEntries.ToList();
            if (lightsInternal.Count > 0) {
                // Lights for which the exporter returns null are skipped, so a light stripped
                // above and not re-exported disappears from the container.
                var exportedLights = lightsInternal.Select(light => _lightExporter.ExportLight(light)).Where(exportedLight => exportedLight != null);
                rootLightInstanceDefinition.SubInstances = rootLightInstanceDefinition.SubInstances.Concat(exportedLights).ToArray();
            }

            sceneAccess.AddInstance(rootInstance, rootLightInstanceDefinition);
        }

        private void AddBlocks(DocumentContents document, ExportScope sceneAccess) {
            var cache = sceneAccess.GetSceneCache();

            foreach (var definition in document.Definitions.SecondaryEntries) {
                var id = new MaterialKey(definition.Id);
                // The current instance for this definition id is fetched before rebuilding, so
                // AddInstance can replace it.
                var existingDefinition = sceneAccess.GetInstanceById(id);

                var instanceDefinition = _sceneTransform.BuildSceneDefinition(cache, definition.GetObjects());
                instanceDefinition.Id = id;

                // Writing into the cache inside the loop makes this definition visible to later
                // BuildSceneDefinition calls in the same loop, because they receive the same cache
                // object.
                cache[id] = instanceDefinition;
                sceneAccess.AddInstance(existingDefinition, instanceDefinition);
            }
        }

        private void AddRhinoObjects(DocumentContents document, ExportScope sceneAccess) {
            var objects = document.Objects;
            var objectIds = new HashSet<MaterialKey>(objects.AllKeys.Select(id => new MaterialKey(id)));

            // Clean instances before adding
            var rootedInstanceDefinition = sceneAccess.RootInstance.Definition;

            var instanceSubs = rootedInstanceDefinition.SubInstances.ToList();
            // Root children whose ids match any changed object key are dropped here and rebuilt
            // below. Geometry that belongs to block definitions is excluded from the rebuild.
            var anyRemoved = instanceSubs.RemoveAll(s => objectIds.Contains(s.Id)) > 0;

            var rhinoObjects = objects.AllEntries.Where(o => !o.IsInstanceDefinitionGeometry).ToList();
            var cache = sceneAccess.GetSceneCache();
            foreach (var rhinoObject in rhinoObjects) {
                // Block references become instance nodes, resolved against the cache that
                // AddBlocks updated earlier in Export. Any other object becomes an object node,
                // and a null result adds nothing.
                switch (rhinoObject) {
                    case InstanceObject instanceObject: {
                            var i = _sceneTransform.BuildInstanceNode(cache, instanceObject);
                            instanceSubs.Add(i);

                            anyRemoved = true;
                            break;
                        }
                    default: {
                            var i = _sceneTransform.BuildObjectNode(rhinoObject);
                            if (i != null) {
                                instanceSubs.Add(i);

                                anyRemoved = true;
                            }

                            break;
                        }
                }
            }

            // The root is swapped only if a child was removed or a node was added; otherwise the
            // scene keeps its current root definition.
            if (anyRemoved) {
                var subReferenceInstance = rootedInstanceDefinition.Clone();
                subReferenceInstance.SubInstances = instanceSubs.ToArray();

                sceneAccess.AddInstance(rootedInstanceDefinition, subReferenceInstance);
            }
        }

        private void AddClippingPlanes(DocumentContents document) {
            var objects = document.Objects;
            var addedIds = new List<Guid>();
            // The ObjectType filter guarantees that the Cast succeeds; geometry inside block
            // definitions is excluded.
            var clippingPlanes = objects.AllEntries.Where(rhinoObject => !rhinoObject.IsInstanceDefinitionGeometry && rhinoObject.ObjectType == ObjectType.ClipPlane).Cast<ClippingPlaneObject>();
            foreach(var plane in clippingPlanes) {
                _documentListener.ActivatePlane(plane);
                addedIds.Add(plane.Id);
            }

            // Every changed key not activated above, whether it belonged to a plane or to other
            // geometry, is passed to OnObjectDeleted together with the document.
            objects.AllKeys.Where(id => !addedIds.Contains(id)).ForEach(planeId => _documentListener.OnObjectDeleted(planeId, document.Document));
        }

        private void AddTextureMappings(DocumentContents document, IIdentityMap sceneAccess)
        {
            // The whole per-object texture mapping table for the document is handed to the scene
            // map in one call.
            var mappings = _sceneTransform.GetObjectTextureMap(document.Document);
            sceneAccess.LoadMappings(mappings);
        }

        private void AddDefaultLayerSettings(DocumentContents document, IIdentityMap sceneAccess)
        {
            // This step runs only when the change set has layer entries, but the visibility map is
            // built from every layer in the document.
            if (!document.Layers.SecondaryEntries.Any()) {
                return;
            }

            // ToDictionary throws ArgumentException if two layers share an id.
            var layersIdToVisibilityMap = document.Document.Layers.ToDictionary(layer => new MaterialKey(layer.Id), layer => layer.IsVisible);

            // Definitions and nodes pass through unchanged; only instances are rewritten.
            sceneAccess.TransferInstanceAndDefinitionChanges(
                definition => definition,
                defInstance =>
                {
                    // Instances on layers missing from the map are returned as they are.
                    if (!layersIdToVisibilityMap.TryGetValue(defInstance.Layer, out var visibility))
                    {
                        return defInstance;
                    }

                    // Returning the same object when visibility already matches avoids a clone, so
                    // only instances whose flag actually flips become new objects.
                    if (defInstance.IsLayerVisible == visibility)
                    {
                        return defInstance;
                    }

                    var newDefInstance = defInstance.Clone();
                    newDefInstance.IsLayerVisible = visibility;

                    return newDefInstance;
                },
                node => node);

            // After visibility is transferred, the listener refreshes the active clipping plane
            // for the document.
            _documentListener.RefreshActivePlane(document.Document);
        }

        #endregion
    }
}
