using Eltador.Cad.Documents;

namespace Eltador.Cad.EmbeddedData;

/// <summary>
/// Container for Embedded Data of the same type.
/// </summary>
public interface ICadEmbeddedDataObjects
{
    /// <summary>
    /// Gets all stored embedded data objects for the given <paramref name="document"/>.
    /// </summary>
    DataObject[] GetAllStoredData(ICadDocument document);

    /// <summary>
    /// Gets the specific embedded data object for the given <paramref name="document"/>.
    /// </summary>
    DataObject GetStoredData(ICadDocument document, DataObjectIdentifier identifier);

    /// <summary>
    /// Raised when any of the embedded data objects has been modified in any of the
    /// <see cref="ICadDocument"/>.
    /// </summary>
    event EventHandler<DataObjectsModifiedEventArgs> DataObjectsModified;

    /// <summary>
    /// Executes any number of provided embedded data modification operations to the given <paramref name="document"/>.
    /// </summary>
    Task ExecuteOperationsAsync(ICadDocument document, CadEmbeddedDataOperation[] operations);
}
