/*
 * Pairs a modifiable world tree with a dictionary of materials keyed by ExportId. Both are stored
 * as the references passed in.
 */
using Eltador.Cad.ExportedWorld;
using System.Collections.Generic;

namespace Eltador.WorldExport
{
    public class WorldInfo
    {
        public IModifiableWorldTree World { get; }

        public Dictionary<ExportId, WorldGraphMaterial> Materials { get; }

        public WorldInfo(IModifiableWorldTree world, Dictionary<ExportId, WorldGraphMaterial> materials)
        {
            World = world;
            Materials = materials;
        }
    }
}
