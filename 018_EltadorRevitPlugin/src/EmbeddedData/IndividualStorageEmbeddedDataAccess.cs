/*
 * Stores each data object in its own DataStorage element, whose entity holds a Guid id, a scope
 * string and the data text split into a string list. Add creates a storage, Modify rewrites its
 * entity, and Delete removes the element. GetData reverses SetEntity, so each storage reads back
 * as exactly one identifier–data pair. Schema guid, name and storage name all come from the
 * supplied EmbeddedDataObjectSchema.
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

        /// <summary>
        /// Always creates a new storage, even if one already holds this identifier; callers choose
        /// between Add and Modify.
        /// </summary>
        public override DataStorage Add(Document document, DataObject dataObject)
        {
            var storage = CreateDataStorage(document);
            var entity = new Entity(EnsureSchemaExists());
            SetEntity(storage, entity, dataObject);
            return storage;
        }

        public override void Modify(DataStorage storage, DataObject dataObject)
        {
            var entity = GetEntity(storage);
            SetEntity(storage, entity, dataObject);
        }

        /// <summary>
        /// The identifier is not consulted, because the storage holds one object and deleting the
        /// element removes it.
        /// </summary>
        public override void Delete(DataStorage storage, DataObjectIdentifier identifier)
        {
            storage.Document.Delete(storage.Id);
        }

        /// <summary>
        /// Field names here must match those read in SetEntity and GetData, or Set and Get calls on
        /// the entity will fail.
        /// </summary>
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
            // Stored as a list of chunks; GetData rejoins them with ChunkedList.MergeChunks.
            entity.Set(DataFieldName, ChunkedList.SplitIntoChunks(dataObject.Data));
            storage.SetEntity(entity);
        }

        protected override IDictionary<DataObjectIdentifier, string> GetData(Entity entity)
        {
            var id = entity.Get<Guid>(IdFieldName);
            var scope = entity.Get<string>(ScopeFieldName);
            var data = ChunkedList.MergeChunks(entity.Get<IList<string>>(DataFieldName));
            // Scope is kept, so the same Guid under different scopes yields distinct identifiers.
            return new Dictionary<DataObjectIdentifier, string> { { new DataObjectIdentifier(id, scope), data } };
        }
    }
}
