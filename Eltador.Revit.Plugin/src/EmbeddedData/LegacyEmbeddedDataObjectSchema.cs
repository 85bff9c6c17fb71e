/*
 * Schema Guid and names that a LegacyEmbeddedDataAccess uses for its schema, its map field and its
 * storage element.
 */
using System;

namespace Eltador.Revit.Plugin.EmbeddedData
{
    public class LegacyEmbeddedDataObjectSchema
    {
        public Guid SchemaGuid { get; init; }
        public string SchemaName { get; init; }
        public string DictFieldName { get; init; }
        public string StorageName { get; init; }
    }
}
