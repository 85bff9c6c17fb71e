using System.Threading.Tasks;

namespace Eltador.AssetDeployment.Clients.Legacy;

/// <summary>
/// Represents a client for validating asset format versions.
/// </summary>
public interface IAssetFormatVersionValidatorClient
{
    /// <summary>
    /// Checks whether the provided format version matches what is expected from the asset store.
    /// </summary>
    /// <param name="currentVersion">The current version.</param>
    /// <returns>Whether the versions match.</returns>
    Task<bool> ValidateCurrentFormatVersionAsync(int currentVersion);
}
