/*
 * Pairs a storage element id with the data read from it and the access object used to change that
 * storage, forming one entry of a document snapshot.
 */
using System.Collections.Generic;
using Eltador.Cad.EmbeddedData;
using Autodesk.Revit.DB;

namespace Eltador.Revit.Plugin.EmbeddedData
{
    public class EmbeddedDataSnapshotOfStorage
    {
        public EmbeddedDataSnapshotOfStorage(ElementId storageId, IDictionary<DataObjectIdentifier, string> snapshot, IEmbeddedDataAccess access)
        {
            StorageId = storageId;
            Snapshot = snapshot;
            Access = access;
        }

        public ElementId StorageId { get; }
        /// <summary>
        /// The passed dictionary reference is stored as given, so later changes to it show through.
        /// </summary>
        public IDictionary<DataObjectIdentifier, string> Snapshot { get; }
        public IEmbeddedDataAccess Access { get; }
    }
}
