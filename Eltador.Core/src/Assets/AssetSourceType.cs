using System;

namespace Eltador.Assets
{
	/// <summary>
	/// Gets the source type for an asset.
	/// </summary>
	[Serializable]
	public enum AssetSourceType
	{
		/// <summary>
		/// Points to a single remote source for assets. Contents of this source is automatically updated and requires a valid online account.
		/// </summary>
		REMOTE,

		/// <summary>
		/// Points to a configurable local directory as source of assets.
		/// </summary>
		LOCAL
	}
}
