/*
 * Builds V-Ray scene names (node name, group path, layer) for each exported model definition,
 * keyed by its entity path. Element info comes from the export cache by element GUID. Lights are
 * named from their type and light-instance id and resolved to their owning element. Other
 * definitions take the element's name.
 */
using Eltador.Cad;
using Eltador.WorldExport;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Eltador.Archicad.Plugin.RenderingSync.VRay
{
    public static class VRaySceneNameParser
    {
        public static Dictionary<EntityPath, VRaySceneName> CreateVRaySceneNames(PathedModelDefinition[] pathedModelDefinitions,
            ArchicadExportCache exportCache)
        {
            var vraySceneNames = new Dictionary<EntityPath, VRaySceneName>();
            foreach (var pathedModelDefinition in pathedModelDefinitions)
            {
                var vraySceneName = CreateVRaySceneName(pathedModelDefinition.Definition, exportCache);
                // Indexer assignment means a duplicate path keeps the last definition's name.
                vraySceneNames[pathedModelDefinition.Path] = vraySceneName;
            }

            return vraySceneNames;
        }

        private static VRaySceneName CreateVRaySceneName(Cad.ExportedWorld.ExportedModelDefinition elementDefinition, ArchicadExportCache exportCache)
        {
            // An id that is not a GUID falls back to Guid.Empty for the cache lookup.
            var elementId = elementDefinition.Id.Id is Guid id ? id : Guid.Empty;

            string GetGroupsPath(ExportElementInfo? info)
            {
                // With no info or no groups, the path root is the element GUID in braces.
                if (!(info?.Groups.Length > 0))
                    return $"{{{elementId}}}";

                // Groups are reversed before joining, so groups [Inner, Outer] give "Outer/Inner".
                return string.Join('/', info.Value.Groups.Reverse().Select(rd => rd.Name));
            }

            string nodeName;
            string elementName;
            string layerName;

            var exportElementInfo = exportCache.GetValue(elementId);
            switch (elementDefinition.Content)
            {
                case Cad.ExportedWorld.ExportedLight exportedLight:
                    {
                        // The "Exported" prefix is stripped from the runtime type name, so
                        // ExportedX becomes X.
                        var lightType = exportedLight.GetType().Name.Replace("Exported", "");
                        var lightInstanceIdentifier = (Archicad.Plugin.RenderingSync.Geometry.LightElement.LightInstanceId)elementDefinition.Id.Id;
                        nodeName = $"{lightType}_{lightInstanceIdentifier.ElementId}_{lightInstanceIdentifier.LightIndex}";
                        // The lookup is repeated with the owning element id, so groups and layer
                        // come from that element.
                        elementId = lightInstanceIdentifier.ElementId;
                        exportElementInfo = exportCache.GetValue(elementId);
                        break;
                    }
                default:
                    nodeName = exportElementInfo?.Info.Name ?? string.Empty;
                    break;
            }
            elementName = $"Element_{nodeName}";
            var groupsPath = $"{GetGroupsPath(exportElementInfo?.Info)}/{elementName}";
            layerName = exportElementInfo?.Info.Layer.Name;

            return new VRaySceneName(nodeName, groupsPath, layerName);
        }
    }
}
