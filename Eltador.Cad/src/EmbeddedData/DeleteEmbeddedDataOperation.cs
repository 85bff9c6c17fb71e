namespace Eltador.Cad.EmbeddedData
{
    /// <summary>
    /// Removes the data object stored under the identifier.
    /// </summary>
    public sealed record DeleteEmbeddedDataOperation : CadEmbeddedDataOperation
    {
        public required DataObjectIdentifier Identifier { get; init; }
    }
}
