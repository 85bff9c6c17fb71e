namespace Eltador.Cad.Assets
{
    /// <summary>
    /// A change of the assets of a document, executed by
    /// <see cref="RenderingSync.ICadRenderingSession.ExecuteAssetOperationsAsync"/>.
    /// </summary>
    public interface ICadAssetOperation
    {
    }
}
