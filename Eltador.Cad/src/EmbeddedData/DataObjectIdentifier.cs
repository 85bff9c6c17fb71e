namespace Eltador.Cad.EmbeddedData
{
    /// <summary>
    /// Identifies one embedded data object within a container of a document. Two identifiers with
    /// the same id and scope are equal.
    /// </summary>
    /// <param name="Id">The id of the data object.</param>
    /// <param name="Scope">The scope within the id; empty when the object has no scope.</param>
    public readonly record struct DataObjectIdentifier(Guid Id, string Scope);
}
