/*
 * Read-only event payload for an asset placement: which definition, from which source, under which
 * placement mode, with which parametric options text.
 */
using System;

namespace Eltador.Assets.Placement
{
	public class AssetPlacementEventArgs : EventArgs
	{
		public AssetDefinition Definition { get; }
		public AssetSourceType AssetSource { get; }
		/// <summary>
		/// The constructor does not check for null; the controller reads this with a
		/// null-conditional and falls back to "Generic".
		/// </summary>
		public AssetPlacementMode PlacementMode { get; }
		public string ParametricOptionsData { get; }


		public AssetPlacementEventArgs (AssetDefinition definition, AssetSourceType assetSource, AssetPlacementMode placementMode, string parametricOptionsData)
		{
			Definition = definition;
			AssetSource = assetSource;
			PlacementMode = placementMode;
			ParametricOptionsData = parametricOptionsData;
		}
	}
}
