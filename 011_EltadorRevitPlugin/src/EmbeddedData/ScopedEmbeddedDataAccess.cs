using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using Eltador.Cad.EmbeddedData;

namespace Eltador.Revit.Plugin.EmbeddedData
{
    /// <summary>Reads and writes embedded data from Revit DataStorage objects.</summary>
    public class ScopedEmbeddedDataAccess : EmbeddedDataAccess
    {
        /// <summary>Naming of the ID field in the schema, matching <see cref="DataObjectIdentifier.Id"/>.</summary>
        private const string IdFieldName = "Id";

        /// <summary>Naming of the Scope field in the schema, matching <see cref="DataObjectIdentifier.Scope"/>.</summary>
        private const string ScopeFieldName = "Scope";

        /// <summary>Naming of the Data array in the schema, matching <see cref="DataObject.Data"/>.</summary>
        private const string DataFieldName = "Data";

        /// <summary>
        /// Schema definition used by this object.
        /// </summary>
        private readonly EmbeddedDataObjectSchema _schema;

        /// <inheritdoc/>
        protected override Guid SchemaGuid => _schema.SchemaGuid;

        /// <inheritdoc/>
        protected override string StorageName => _schema.StorageName;

        /// <summary>Initializes a new instance of the <see cref="ScopedEmbeddedDataAccess"/> class.</summary>
        /// <param name="schema">Schema to use to access <see cref="DataObject"/>.</param>
        public ScopedEmbeddedDataAccess(EmbeddedDataObjectSchema schema)
        {
            _schema = schema;
        }

        /// <inheritdoc/>
        public override DataStorage Add(Document document, DataObject dataObject)
        {
            DataStorage dataStorage = CreateDataStorage(document);
            // Every Add creates its own DataStorage element holding exactly one entity, so one
            // storage maps to one data object.
            Entity entity = new Entity(EnsureSchemaExists());
            SetEntity(dataStorage, entity, dataObject);
            return dataStorage;
        }

        /// <inheritdoc/>
        public override void Modify(DataStorage storage, DataObject dataObject)
        {
            Entity entity = GetEntity(storage);
            SetEntity(storage, entity, dataObject);
        }

        /// <inheritdoc/>
        public override void Delete(DataStorage storage, DataObjectIdentifier dataObjectId)
        {
            // The whole storage element is removed, since it holds only this one object; the
            // identifier is not needed to find it.
            storage.Document.Delete(storage.Id);
        }

        /// <inheritdoc/>
        protected override void BuildSchema(SchemaBuilder schemaBuilder)
        {
            schemaBuilder.SetSchemaName(_schema.SchemaName);

            // Field names and types form the stored schema layout, so changing them stops data
            // already saved in project files from being read back through this schema.
            schemaBuilder.AddSimpleField(IdFieldName, typeof(Guid));
            schemaBuilder.AddSimpleField(ScopeFieldName, typeof(string));
            schemaBuilder.AddArrayField(DataFieldName, typeof(string));
        }

        /// <summary>Writes data to an entity and stores it in the embedded data storage.</summary>
        /// <param name="storage">Embedded data storage to hold the entity.</param>
        /// <param name="entity">Entity to write.</param>
        /// <param name="dataObject">Data object to write.</param>
        private void SetEntity(DataStorage storage, Entity entity, DataObject dataObject)
        {
            entity.Set(IdFieldName, dataObject.Id.Id);
            entity.Set(ScopeFieldName, dataObject.Id.Scope);
            // The data is split into chunks because a single string field has a size limit;
            // reading reverses this with MergeChunks.
            entity.Set(DataFieldName, ChunkedList.SplitIntoChunks(dataObject.Data));
            storage.SetEntity(entity);
        }

        /// <inheritdoc/>
        protected override IDictionary<DocumentDataIdentifier, string> GetData(Entity entity)
        {
            Guid id = entity.Get<Guid>(IdFieldName);
            string scope = entity.Get<string>(ScopeFieldName);
            string data = ChunkedList.MergeChunks(entity.Get<IList<string>>(DataFieldName));
            // Each storage yields exactly one id/scope entry, matching the one-object-per-storage
            // layout used by Add.
            return new Dictionary<DocumentDataIdentifier, string>()
            {
                [new DocumentDataIdentifier(id, scope)] = data
            };
        }
    }
}
