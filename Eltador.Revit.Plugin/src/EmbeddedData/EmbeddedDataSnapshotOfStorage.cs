/*
 * Pairs one storage element's id and its decoded identifier-to-data map with the access object
 * that read it. The dictionary is kept exactly as it was passed in.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Eltador.Cad.EmbeddedData;

namespace Eltador.Revit.Plugin.EmbeddedData
{
    public class EmbeddedDataSnapshotOfStorage
    {
        public EmbeddedDataSnapshotOfStorage(ElementId storageId,
                                             IDictionary<DataObjectIdentifier, string> snapshot,
                                             IEmbeddedDataAccess access)
        {
            StorageId = storageId;
            Snapshot = snapshot;
            Access = access;
        }

        public ElementId StorageId { get; }
        public IDictionary<DataObjectIdentifier, string> Snapshot { get; }
        public IEmbeddedDataAccess Access { get; }
    }
}
