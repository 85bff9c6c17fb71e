using Eltador.WorldExport;

using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

namespace Eltador.Cad.ExportedWorld
{
    /// <summary>
    /// Both properties are required at construction; ExtraData stays null unless set internally.
    /// </summary>
    public class ExportedWorld
    {
        public required ExportedModelInstance Geometry { get; init; }
        public required WorldGraphMaterials Materials { get; init; }
        /// <summary>
        /// Scene names by model path, set by the hosts for a VRayScene export; null otherwise.
        /// </summary>
        public Dictionary<EntityPath, VRaySceneName>? VRaySceneNames { get; init; }

        // Carries over disposable costed engine contents over non-costed clones (such as textures)
        // Carries over baked meshes from the social apis
        internal ExtraDataContainer? ExtraData { get; set; }

        internal class ExtraDataContainer
        {
            public required ImmutableDictionary<EntityPath, ExportedModelDefinition> Definitions { get; init; }
            public required ImmutableDictionary<ExportedModelDefinition, int> DefinitionRefCounts { get; init; }
            /// <summary>
            /// Keyed by Dictionary instances, which compare by reference, so counts track specific
            /// dictionary objects.
            /// </summary>
            public required ImmutableDictionary<Dictionary<ExportId, WorldGraphMaterial>, int> ExternalMaterialRefCounts { get; init; }
        }
    }
}
