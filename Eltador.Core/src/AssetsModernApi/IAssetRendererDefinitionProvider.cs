using Eltador.Assets;
using Eltador.Cad.Assets;
using Eltador.FileFormats.AssetFormat;
using System;
using AssetSourceType = Eltador.Cad.Assets.AssetSourceType;

namespace Eltador.AssetsModernApi
{
	/// <summary>
	/// Interface providing information about the renderer data of asset packages.
	/// </summary>
	public interface IAssetRendererDefinitionProvider : IAssetRendererDataProvider
	{
		/// <summary>
		/// Gets an object that contains definition for renderer of the package referenced by the given <paramref name="assetId"/>.
		/// </summary>
		Asset GetAssetRendererDefinition(Guid assetId, AssetSourceType source);

		/// <summary>
		/// Gets a path to a file defining rederer for the package, referenced by the given <paramref name="assetId"/>.
		/// </summary>
		string GetPathToCachedAssetRendererDefinition(Guid assetId, AssetSourceType source);
	}
}
