namespace Eltador.Cad.EmbeddedData
{
    /// <summary>
    /// One modification of the embedded data of a document, executed through
    /// <see cref="ICadEmbeddedDataObjects.ExecuteOperationsAsync"/>.
    /// </summary>
    public abstract record CadEmbeddedDataOperation;
}
