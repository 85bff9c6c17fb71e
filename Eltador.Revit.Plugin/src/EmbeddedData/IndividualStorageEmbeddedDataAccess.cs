/*
 * Stores exactly one data object per DataStorage element, in an entity with an Id Guid, a Scope
 * string and the data split into a string array by ChunkedList. Add creates a new named storage
 * for each object, Modify rewrites the fields of the storage's existing entity, and GetData
 * rejoins the array so each read yields a one-entry map. Because an element holds only one object,
 * Delete removes the whole element.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using Eltador.Cad.EmbeddedData;

namespace Eltador.Revit.Plugin.EmbeddedData
{
    public class IndividualStorageEmbeddedDataAccess : EmbeddedDataAccess
    {
        private const string IdFieldName = "Id";
        private const string ScopeFieldName = "Scope";
        private const string DataFieldName = "Data";
        private readonly EmbeddedDataObjectSchema _schema;

        protected override Guid SchemaGuid => _schema.SchemaGuid;
        protected override string StorageName => _schema.StorageName;

        public IndividualStorageEmbeddedDataAccess(EmbeddedDataObjectSchema schema)
        {
            _schema = schema;
        }

        public override DataStorage Add(Document document, DataObject dataObject)
        {
            DataStorage dataStorage = CreateDataStorage(document);
            // The entity is built from the schema directly because the new storage has no entity
            // yet.
            Entity entity = new Entity(EnsureSchemaExists());
            SetEntity(dataStorage, entity, dataObject);

            return dataStorage;
        }

        public override void Modify(DataStorage storage, DataObject dataObject)
        {
            Entity entity = GetEntity(storage);
            SetEntity(storage, entity, dataObject);
        }

        public override void Delete(DataStorage storage, DataObjectIdentifier identifier)
        {
            storage.Document.Delete(storage.Id);
        }

        protected override void BuildSchema(SchemaBuilder schemaBuilder)
        {
            schemaBuilder.SetSchemaName(_schema.SchemaName);
            schemaBuilder.AddSimpleField(IdFieldName, typeof(Guid));
            schemaBuilder.AddSimpleField(ScopeFieldName, typeof(string));
            schemaBuilder.AddArrayField(DataFieldName, typeof(string));
        }

        private void SetEntity(DataStorage storage, Entity entity, DataObject dataObject)
        {
            entity.Set(IdFieldName, dataObject.Identifier.Id);
            entity.Set(ScopeFieldName, dataObject.Identifier.Scope);
            // Values longer than ChunkedList.ChunkSize become several array items. Shorter ones,
            // including empty strings, become a single item.
            entity.Set(DataFieldName, ChunkedList.SplitIntoChunks(dataObject.Data));

            storage.SetEntity(entity);
        }

        protected override IDictionary<DataObjectIdentifier, string> GetData(Entity entity)
        {
            Guid dataId = entity.Get<Guid>(IdFieldName);
            string scope = entity.Get<string>(ScopeFieldName);
            // Joining the array restores the original string. The scope read back keeps
            // identifiers from different scopes apart, whereas the legacy map always reports an
            // empty scope.
            string data = ChunkedList.MergeChunks(entity.Get<IList<string>>(DataFieldName));

            return new Dictionary<DataObjectIdentifier, string> { { new DataObjectIdentifier(dataId, scope), data } };
        }
    }
}
