namespace Eltador.Cad.EmbeddedData
{
    /// <summary>
    /// One embedded data object: its identifier and its serialized data.
    /// </summary>
    /// <param name="Identifier">The identifier of the object.</param>
    /// <param name="Data">The serialized data stored for the object.</param>
    public sealed record DataObject(DataObjectIdentifier Identifier, string Data);
}
