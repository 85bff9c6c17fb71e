namespace Eltador.Cad.EmbeddedData
{
    /// <summary>
    /// Stores the data object, adding it or replacing the data stored under its identifier.
    /// </summary>
    public sealed record SetEmbeddedDataOperation : CadEmbeddedDataOperation
    {
        public required DataObject DataObject { get; init; }
    }
}
