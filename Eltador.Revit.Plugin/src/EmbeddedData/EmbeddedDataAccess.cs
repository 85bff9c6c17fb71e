/*
 * Shared base for reading and writing data objects in Revit extensible storage. A subclass
 * supplies the schema Guid, the storage element's name, the schema fields and how an entity maps
 * to identifier-to-string entries. This class finds matching DataStorage elements, creates named
 * ones, registers the schema on first use, and wraps an entity's content into an
 * EmbeddedDataSnapshotOfStorage that points back to this access object. Add, Modify and Delete
 * change the document, so callers run them inside an open Revit transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using Eltador.Cad.EmbeddedData;

namespace Eltador.Revit.Plugin.EmbeddedData
{
    public abstract class EmbeddedDataAccess : IEmbeddedDataAccess
    {
        protected abstract Guid SchemaGuid { get; }
        protected abstract string StorageName { get; }

        protected abstract IDictionary<DataObjectIdentifier, string> GetData(Entity entity);

        public abstract DataStorage Add(Document document, DataObject dataObject);
        public abstract void Modify(DataStorage storage, DataObject dataObject);
        public abstract void Delete(DataStorage storage, DataObjectIdentifier identifier);

        protected abstract void BuildSchema(SchemaBuilder schemaBuilder);

        public bool IsCorrespondingStorage(DataStorage storage)
        {
            // Both checks are needed: a storage that carries the schema under another name is
            // rejected, and so is one with the right name but without the schema.
            return storage.Name == StorageName && storage.GetEntitySchemaGuids().Contains(SchemaGuid);
        }

        public IEnumerable<DataStorage> GetDataStorages(Document document)
        {
            FilteredElementCollector collector = new FilteredElementCollector(document);
            // The storage filter keeps only elements that carry SchemaGuid, and the name is then
            // compared for each of those results.
            return collector.OfClass(typeof(DataStorage))
                            .WherePasses(new ExtensibleStorageFilter(SchemaGuid))
                            .Where(x => x.Name == StorageName)
                            .Cast<DataStorage>();
        }

        public EmbeddedDataSnapshotOfStorage ReadSnapshot(DataStorage storage)
        {
            Entity entity = GetEntity(storage);
            IDictionary<DataObjectIdentifier, string> entityContent = GetData(entity);

            return new EmbeddedDataSnapshotOfStorage(storage.Id, entityContent, this);
        }

        protected DataStorage CreateDataStorage(Document document)
        {
            DataStorage storage = DataStorage.Create(document);
            storage.Name = StorageName;

            return storage;
        }

        protected Entity GetEntity(DataStorage storage)
        {
            Schema schema = EnsureSchemaExists();
            return storage.GetEntity(schema);
        }

        protected Schema EnsureSchemaExists()
        {
            // Schema.Lookup returns null when no schema with this Guid is loaded. The schema is
            // then built once, and later calls find it.
            Schema schema = Schema.Lookup(SchemaGuid);
            if (schema is null)
            {
                SchemaBuilder builder = new SchemaBuilder(SchemaGuid);
                BuildSchema(builder);

                schema = builder.Finish();
            }

            return schema;
        }
    }
}
