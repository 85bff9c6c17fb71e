using System;
using System.Threading.Tasks;

namespace Eltador.Assets
{
	/// <summary>
	/// Exposes methods for querying file paths to assets by their identifier.
	/// </summary>
	public interface IAssetFileProvider
	{
		/// <summary>
		/// Gets the file path for an asset identified by the given guid asynchronously.
		/// </summary>
		Task<string> GetFilePathAsync(Guid identifier);

		/// <summary>
		/// Tries to get the file path for an asset identified by the given guid synchronously.
		/// </summary>
		bool TryGetFilePath(Guid identifier, out string assetFilePath);
	}
}
