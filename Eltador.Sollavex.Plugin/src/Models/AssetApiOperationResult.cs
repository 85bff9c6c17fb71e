/*
 * Lists the possible outcomes of an asset API operation.
 */
namespace Eltador.Sollavex.Plugin.Models
{
    public enum AssetApiOperationResult
    {
        Ok,
        NotFound,
        NotAnAsset,
        IsReadonly,
        CreateFailed,
        EmbedAssetDataFailed
    }
}
