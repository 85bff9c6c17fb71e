/*
 * Minimal provider offering exactly one placement mode, a GenericPlacementMode that is also the
 * default.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;


namespace Eltador.Assets.Placement
{
	public class DummyAssetPlacementModeProvider : IAssetPlacementModeProvider
	{
		public IReadOnlyCollection<AssetPlacementMode> PlacementModes { get; }
		public AssetPlacementMode DefaultPlacementMode { get; }


		public DummyAssetPlacementModeProvider ()
		{
			DefaultPlacementMode = new GenericPlacementMode();
			// Wraps that same instance, so the default is reference-equal to the only entry, and
			// the read-only wrapper keeps callers from changing the set.
			PlacementModes = new ReadOnlyCollection<AssetPlacementMode>(new AssetPlacementMode[] { DefaultPlacementMode });
		}
	}
}
