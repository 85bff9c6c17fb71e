namespace Eltador.Assets
{
    /// <summary>
    /// A query of an <see cref="IAssetDefinitionQueryProvider"/>. No caller sets criteria yet.
    /// </summary>
    public class AssetQuery
    {
    }
}
