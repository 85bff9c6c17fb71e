using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using Eltador.Cad.EmbeddedData;

namespace Eltador.Revit.Plugin.EmbeddedData;

/// <summary>
/// Base for reading and writing key-value data kept in DataStorage elements under one schema.
/// </summary>
public abstract class EmbeddedDataAccess : IEmbeddedDataAccess
{
    /// <summary>
    /// The immutable identifier of an embedded data schema aka DataStorage.
    /// </summary>
    protected abstract Guid SchemaGuid { get; }

    /// <summary>
    /// The unique name of a given DataStorage.
    /// </summary>
    protected abstract string StorageName { get; }

    public abstract DataStorage Add(Document document, DataObject dataObject);

    public abstract void Modify(DataStorage storage, DataObject dataObject);

    public abstract void Delete(DataStorage storage, DataObjectIdentifier identifier);

    /// <summary>
    /// Retrieves all string key-pairs saved in a given DataStorage.
    /// </summary>
    /// <remarks>
    /// Implementations are required to resolve any chunking and give consumers the impression of infinite length values
    /// stored in a single key.
    /// </remarks>
    protected abstract IDictionary<DataObjectIdentifier, string> GetData(Entity entity);

    /// <summary>
    /// Defines a schema (aka DataStorage ExtensibleStorage definition).
    /// </summary>
    protected abstract void BuildSchema(SchemaBuilder schemaBuilder);

    /// <summary>
    /// A storage matches only when both its name and its attached schema agree.
    /// </summary>
    public bool IsCorrespondingStorage(DataStorage storage)
    {
        return storage.Name == StorageName
            && storage.GetEntitySchemaGuids().Contains(SchemaGuid);
    }

    /// <summary>
    /// Filters by schema first, then by name, since several storages may carry the same schema.
    /// </summary>
    public IEnumerable<DataStorage> GetDataStorages(Document document)
    {
        var collector = new FilteredElementCollector(document);
        var elementFilter = new ExtensibleStorageFilter(SchemaGuid);

        return collector
            .OfClass(typeof(DataStorage))
            .WherePasses(elementFilter)
            .Where(x => x.Name == StorageName)
            .Cast<DataStorage>();
    }

    public EmbeddedDataSnapshotOfStorage ReadSnapshot(DataStorage storage)
    {
        Entity entity = GetEntity(storage);
        IDictionary<DataObjectIdentifier, string> data = GetData(entity);

        return new EmbeddedDataSnapshotOfStorage(storage.Id, data, this);
    }

    protected DataStorage CreateDataStorage(Document document)
    {
        DataStorage dataStorage = DataStorage.Create(document);
        dataStorage.Name = StorageName;

        return dataStorage;
    }

    /// <summary>
    /// Ensures the schema is registered before asking the storage for its entity.
    /// </summary>
    protected Entity GetEntity(DataStorage storage)
    {
        Schema schema = EnsureSchemaExists();
        return storage.GetEntity(schema);
    }

    protected Schema EnsureSchemaExists()
    {
        // Schemas are looked up by GUID; the builder runs only when no schema with this GUID
        // exists yet.
        Schema schema = Schema.Lookup(SchemaGuid);
        if (schema == null)
        {
            SchemaBuilder schemaBuilder = new SchemaBuilder(SchemaGuid);

            BuildSchema(schemaBuilder);

            schema = schemaBuilder.Finish();
        }

        return schema;
    }
}
