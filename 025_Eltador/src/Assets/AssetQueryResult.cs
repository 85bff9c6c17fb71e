namespace Eltador.Assets
{
    /// <summary>
    /// The answer of an <see cref="IAssetDefinitionQueryProvider"/>; the asset library reads its
    /// results from <see cref="AssetsModernApi.AssetQueryResult"/> instead.
    /// </summary>
    public class AssetQueryResult
    {
    }
}
