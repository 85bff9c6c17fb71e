/*
 * Dictionary of materials keyed by ExportId; the second constructor copies the entries of an
 * existing dictionary.
 */
using System.Collections.Generic;

namespace Eltador.Cad.ExportedWorld
{
    public sealed class WorldGraphMaterials : Dictionary<ExportId, WorldGraphMaterial>
    {
        public WorldGraphMaterials()
        {
        }

        public WorldGraphMaterials(IDictionary<ExportId, WorldGraphMaterial> dictionary) : base(dictionary)
        {
        }
    }
}
