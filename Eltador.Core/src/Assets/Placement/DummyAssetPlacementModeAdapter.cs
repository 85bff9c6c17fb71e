/*
 * Adapter stub: both display-text and strategy lookups throw NotSupportedException for any
 * placement mode.
 */
namespace Eltador.Assets.Placement
{
	public class DummyAssetPlacementModeAdapter : IAssetPlacementModeAdapter
	{
		public string GetDisplayText (AssetPlacementMode placementMode)
		{
			throw new System.NotSupportedException();
		}

		public object GetPlacementStrategy (AssetPlacementMode placementMode)
		{
			throw new System.NotSupportedException();
		}
	}
}
