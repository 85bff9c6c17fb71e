namespace Eltador.Assets
{
	/// <summary>
	/// Defines methods for resolving asset components for a given asset source.
	/// </summary>
	public interface IAssetComponentResolver
	{
		/// <summary>
		/// Resolves the <see cref="IAssetDefinitionQueryProvider"/> which matches the given <see cref="AssetSourceType"/>.
		/// </summary>
		IAssetDefinitionQueryProvider ResolveAssetDefinitionQueryProvider(AssetSourceType sourceType);

		/// <summary>
		/// Resolves the <see cref="IAssetDefinitionLoader"/> which matches the given <see cref="AssetSourceType"/>.
		/// </summary>
		IAssetDefinitionLoader ResolveAssetDefinitionLoader(AssetSourceType sourceType);

		/// <summary>
		/// Resolves the <see cref="IAssetPackageLoader"/> which matches the given <see cref="AssetSourceType"/>.
		/// </summary>
		IAssetPackageLoader ResolveAssetPackageLoader(AssetSourceType sourceType);

		/// <summary>
		/// Resolves the <see cref="IAssetFileProvider"/> which matches the given <see cref="AssetSourceType"/>.
		/// </summary>
		IAssetFileProvider ResolveAssetFileProvider(AssetSourceType sourceType);
	}
}
