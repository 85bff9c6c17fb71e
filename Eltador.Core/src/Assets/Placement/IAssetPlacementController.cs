using System;

namespace Eltador.Assets.Placement
{
	/// <summary>
	/// Interface defining the placement of assets.
	/// </summary>
	public interface IAssetPlacementController
	{
		/// <summary>
		/// Occurs when an asset placement has begun.
		/// </summary>
		event EventHandler<AssetPlacementEventArgs> AssetPlacementStarted;

		/// <summary>
		/// Occurs when an asset placement has ended.
		/// </summary>
		event EventHandler<AssetPlacementCompletionEventArgs> AssetPlacementEnded;

		/// <summary>
		/// Start the placement of an asset.
		/// </summary>
		void BeginAssetPlacement(AssetPlacementEventArgs e);

		/// <summary>
		/// Call when an asset has been placed.
		/// </summary>
		void OnAssetPlaced(Guid assetId, AssetSourceType assetSource, string strategyId);

		/// <summary>
		/// Call when an asset has been placed.
		/// </summary>
		void OnAssetPlaced(AssetPlacementEventArgs e);

		/// <summary>
		/// End the placement of an asset.
		/// </summary>
		/// <param name="returnToAssetSelection">Signals whether to return to the asset selection step. This means the user is not just deselecting the current asset but trying to place multiple assets of different types.</param>
		/// <param name="hasLeftPlacementMode">Signals whether this ending also leaves the placement mode i.e. goes back to normal navigation mode</param>
		void EndAssetPlacement(bool returnToAssetSelection, bool hasLeftPlacementMode);
	}
}
