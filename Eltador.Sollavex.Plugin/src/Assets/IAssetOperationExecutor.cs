using Eltador.Cad.Assets;

namespace Eltador.Sollavex.Plugin.Assets
{
    /// <summary>
    /// Helper-class to execute asset-operations.
    /// </summary>
    public interface IAssetOperationExecutor
    {
        /// <summary>Executes the assetoperations.</summary>
        /// <param name="progress">Progress reporter for several asset-operations</param>
        /// <param name="operations">Asset-operations to execute</param>
        AssetOperationResult[] ExecuteAssetOperations(System.IProgress<int> progress, params ICadAssetOperation[] operations);
    }
}
