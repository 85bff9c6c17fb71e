namespace Eltador.AssetDeployment;

/// <summary>
/// Represents options for processing batch operations in the Asset Deployment service.
/// </summary>
public static class AssetDeploymentBatchOptions
{
    /// <summary>
    /// The maximum number of parallel downloads allowed.
    /// </summary>
    public const int MaxParallelDownloads = 100;

    /// <summary>
    /// The maximum number of parallel uploads allowed.
    /// </summary>
    public const int MaxParallelUploads = 100;
}
