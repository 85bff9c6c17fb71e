/*
 * Mutable store of materials keyed by entity ExportId; CreateSnapshot returns them as
 * WorldGraphMaterials, the type that ExportedWorld.Materials holds.
 */
using Eltador.Cad;
using Eltador.Cad.ExportedWorld;

using System.Collections.Generic;
using System.Collections.Immutable;

namespace Eltador.WorldExport
{
    public interface IModifiableMaterialsCollection
    {
        WorldGraphMaterials CreateSnapshot();

        void AddOrUpdate(ExportId entityId, WorldGraphMaterial material);

        void Clear();

        void Remove(ExportId entityId);

        void Set(IDictionary<ExportId, WorldGraphMaterial> materials);

        bool Contains(ExportId entityId);
    }
}
