using System.Collections.Generic;

namespace Eltador.Assets.Placement
{
	/// <summary>
	/// Must be implemented by objects that hold available placement modes (e.g. commands).
	/// </summary>
	public interface IAssetPlacementModeProvider
	{
		/// <summary>
		/// Gets a value indicating the available placement modes.
		/// </summary>
		IReadOnlyCollection<AssetPlacementMode> PlacementModes { get; }

		/// <summary>
		/// Gets a value indicating the default asset placement mode.
		/// </summary>
		AssetPlacementMode DefaultPlacementMode { get; }
	}
}
