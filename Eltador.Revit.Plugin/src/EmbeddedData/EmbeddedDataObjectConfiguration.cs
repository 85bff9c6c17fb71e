/*
 * Groups a legacy access object and a per-object storage access object with a transaction name,
 * for one kind of embedded data.
 */
namespace Eltador.Revit.Plugin.EmbeddedData
{
    public class EmbeddedDataObjectConfiguration
    {
        public IEmbeddedDataAccess LegacyAccess { get; init; }
        public IEmbeddedDataAccess IndividualStorageAccess { get; init; }
        public string TransactionName { get; init; }
    }
}
