/*
 * Contract over Revit DataStorage elements: testing whether a storage corresponds, listing a
 * document's storages, reading a snapshot, and adding, modifying or deleting data objects, with
 * Add returning a DataStorage.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using Eltador.Cad.EmbeddedData;
using System.Collections.Generic;

namespace Eltador.Revit.Plugin.EmbeddedData
{
    public interface IEmbeddedDataAccess
    {
        bool IsCorrespondingStorage(DataStorage storage);
        IEnumerable<DataStorage> GetDataStorages(Document document);
        EmbeddedDataSnapshotOfStorage ReadSnapshot(DataStorage storage);

        DataStorage Add(Document document, DataObject dataObject);
        void Modify(DataStorage storage, DataObject dataObject);
        void Delete(DataStorage storage, DataObjectIdentifier identifier);
    }
}
