namespace Eltador.Cad.EmbeddedData
{
    /// <summary>
    /// Removes every data object of the container, before the operations that follow it.
    /// </summary>
    public sealed record ResetEmbeddedDataOperation : CadEmbeddedDataOperation;
}
