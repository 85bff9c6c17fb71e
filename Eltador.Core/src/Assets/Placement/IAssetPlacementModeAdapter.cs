namespace Eltador.Assets.Placement
{
	/// <summary>
	/// Adapter to get asset placement mode specific information.
	/// </summary>
	public interface IAssetPlacementModeAdapter
	{
		/// <summary>
		/// Returns information text for the placement mode.
		/// </summary>
		string GetDisplayText(AssetPlacementMode placementMode);
	}
}
