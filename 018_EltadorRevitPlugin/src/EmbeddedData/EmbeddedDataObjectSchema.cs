/*
 * Holds a schema GUID, schema name and storage name, each settable only during initialization.
 */
using System;

namespace Eltador.Revit.Plugin.EmbeddedData;

public class EmbeddedDataObjectSchema
{
    public Guid SchemaGuid { get; init; }
    public string SchemaName { get; init; }
    public string StorageName { get; init; }
}
