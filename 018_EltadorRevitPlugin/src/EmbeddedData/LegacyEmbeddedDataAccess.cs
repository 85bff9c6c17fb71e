/*
 * Keeps every data object of a document in one shared DataStorage, as a Guid-to-string map field
 * split into chunks by ChunkedDictionary. Each change reads the whole map, edits one key and
 * writes the whole map back through SetEntityData. Scope is not stored, so objects read back with
 * an empty scope and two identifiers differing only in scope share one entry.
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
            // Reuses the first existing storage with this schema, so repeated Add calls fill one
            // storage instead of creating new ones.
            var storage = GetDataStorages(document).FirstOrDefault();
            if (storage == null)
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
            // A new storage starts with a map holding only this object.
            var dictionary = new Dictionary<Guid, string> { { dataObject.Identifier.Id, dataObject.Data } };
            SetEntityData(storage, dictionary);
        }

        public override void Modify(DataStorage storage, DataObject dataObject)
        {
            var entity = GetEntity(storage);
            var data = GetEntityData(entity);

            // Adds the object, or replaces its data if the Guid is already present.
            data[dataObject.Identifier.Id] = dataObject.Data;

            SetEntityData(storage, data);
        }

        public override void Delete(DataStorage storage, DataObjectIdentifier identifier)
        {
            var entity = GetEntity(storage);
            var data = GetEntityData(entity);

            // Only the key is removed; the storage element remains even when the map becomes
            // empty.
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
            // Every entry gets String.Empty as scope, since the map key carries only the Guid.
            return GetEntityData(entity).ToDictionary(x => new DataObjectIdentifier(x.Key, String.Empty), x => x.Value);
        }

        private IDictionary<Guid, string> GetEntityData(Entity entity)
        {
            return ChunkedDictionary.MergeChunks(entity.Get<IDictionary<Guid, string>>(_schema.DictFieldName));
        }

        private void SetEntityData(DataStorage storage, IDictionary<Guid, string> dataObjects)
        {
            var schema = EnsureSchemaExists();
            // A fresh entity is built from the schema and replaces the storage's entity as a
            // whole.
            var entity = new Entity(schema);
            var chunkedData = ChunkedDictionary.SplitIntoChunks(dataObjects);

            entity.Set(_schema.DictFieldName, chunkedData);
            storage.SetEntity(entity);
        }
    }

    /// <summary>
    /// Init-only settings naming the legacy schema, its map field and its storage.
    /// </summary>
    public class LegacyEmbeddedDataObjectSchema
    {
        public Guid SchemaGuid { get; init; }
        public string SchemaName { get; init; }
        public string DictFieldName { get; init; }
        public string StorageName { get; init; }
    }
}
