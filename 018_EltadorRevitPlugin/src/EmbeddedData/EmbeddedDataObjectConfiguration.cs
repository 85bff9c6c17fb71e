namespace Eltador.Revit.Plugin.EmbeddedData;

/// <summary>
/// Configuration options that capture any subtleties for individual kinds of <see cref="Eltador.Cad.EmbeddedData.DataObject"/>.
/// </summary>
public class EmbeddedDataObjectConfiguration
{
    /// <summary>
    /// Access to embedded data objects: legacy access allowing reading all embedded data in one fell swoop.
    /// </summary>
    public IEmbeddedDataAccess LegacyAccess { get; init; }

    /// <summary>
    /// Access to embedded data objects: data per individual DataStorage.
    /// </summary>
    public IEmbeddedDataAccess IndividualStorageAccess { get; init; }

    /// <summary>
    /// Name of the transaction during which a given DataObject is modified.
    /// </summary>
    public string TransactionName { get; init; }
}
