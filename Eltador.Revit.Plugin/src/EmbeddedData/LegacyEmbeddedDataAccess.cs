/*
 * Keeps all data objects of one kind in a single DataStorage, as a Guid-to-string map field
 * chunked with ChunkedDictionary. Every change reads the whole map, merges chunk entries back into
 * their values, edits the map, then splits it and writes a fresh entity, so chunk Guids are
 * regenerated on each write. Only the Guid part of an identifier is stored, and reads report an
 * empty scope.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using Eltador.Cad.EmbeddedData;

namespace Eltador.Revit.Plugin.EmbeddedData
{
    public class LegacyEmbeddedDataAccess : EmbeddedDataAccess
    {
        private readonly LegacyEmbeddedDataObjectSchema _schema;

        protected override Guid SchemaGuid => _schema.SchemaGuid;
        protected override string StorageName => _schema.StorageName;

        public LegacyEmbeddedDataAccess(LegacyEmbeddedDataObjectSchema schema)
        {
            _schema = schema;
        }

        public override DataStorage Add(Document document, DataObject dataObject)
        {
            // The first matching storage is reused if the document already has one, so repeated
            // Adds collect their objects into the same element.
            DataStorage storage = GetDataStorages(document).FirstOrDefault();
            if (storage is null)
            {
                storage = CreateDataStorage(document);
                Initialize(storage, dataObject);
            }
            else
            {
                Modify(storage, dataObject);
            }

            return storage;
        }

        private void Initialize(DataStorage storage, DataObject dataObject)
        {
            Dictionary<Guid, string> initialData = new Dictionary<Guid, string> { { dataObject.Identifier.Id, dataObject.Data } };
            SetEntityData(storage, initialData);
        }

        public override void Modify(DataStorage storage, DataObject dataObject)
        {
            Entity entity = GetEntity(storage);
            // The map is merged before editing so that old chunk entries are dropped and not split
            // a second time when it is written back.
            IDictionary<Guid, string> data = GetEntityData(entity);

            // Assigning by index adds a new Guid or replaces the value already stored for it.
            data[dataObject.Identifier.Id] = dataObject.Data;

            SetEntityData(storage, data);
        }

        public override void Delete(DataStorage storage, DataObjectIdentifier identifier)
        {
            Entity entity = GetEntity(storage);
            IDictionary<Guid, string> data = GetEntityData(entity);

            data.Remove(identifier.Id);
            SetEntityData(storage, data);
        }

        protected override void BuildSchema(SchemaBuilder schemaBuilder)
        {
            schemaBuilder.SetSchemaName(_schema.SchemaName);
            schemaBuilder.AddMapField(_schema.DictFieldName, typeof(Guid), typeof(string));
        }

        protected override IDictionary<DataObjectIdentifier, string> GetData(Entity entity)
        {
            IDictionary<Guid, string> data = GetEntityData(entity);

            return data.ToDictionary(x => new DataObjectIdentifier(x.Key, string.Empty), x => x.Value);
        }

        private IDictionary<Guid, string> GetEntityData(Entity entity)
        {
            return ChunkedDictionary.MergeChunks(entity.Get<IDictionary<Guid, string>>(_schema.DictFieldName));
        }

        private void SetEntityData(DataStorage storage, IDictionary<Guid, string> dataObjects)
        {
            // A new entity replaces the whole stored map. Example: a 20,000,000-character value
            // becomes chunks of 8388608, 8388608 and 3222784 characters under new Guids, and its
            // own key holds the chunk definition.
            Entity entity = new Entity(EnsureSchemaExists());

            IDictionary<Guid, string> chunkedDataObjects = ChunkedDictionary.SplitIntoChunks(dataObjects);
            entity.Set(_schema.DictFieldName, chunkedDataObjects);

            storage.SetEntity(entity);
        }
      }
}
