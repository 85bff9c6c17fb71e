/*
 * Settings an IndividualStorageEmbeddedDataAccess uses to build its schema and to name its storage
 * elements.
 */
using System;

namespace Eltador.Revit.Plugin.EmbeddedData
{
    public class EmbeddedDataObjectSchema
    {
        public Guid SchemaGuid { get; init; }
        public string SchemaName { get; init; }
        public string StorageName { get; init; }
    }
}
