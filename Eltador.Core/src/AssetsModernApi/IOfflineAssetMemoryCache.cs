namespace Eltador.AssetsModernApi
{
	/// <summary>
	/// Defines an interface for a manually invalidateable memory cache that stores deserialized offline asset data.
	/// </summary>
	public interface IOfflineAssetMemoryCache
	{
		/// <summary>
		/// Invalidates the internal memory cache by forcing a clean reload.
		/// </summary>
		void Invalidate();
	}
}
