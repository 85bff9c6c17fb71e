/*
 * Base placement mode whose name is read from attribute metadata.
 */
using System.Linq;


namespace Eltador.Assets.Placement
{
	public abstract class AssetPlacementMode
	{
		public string PlacementName => (PlacementNameSource?.GetType().GetCustomAttributes(typeof(AssetPlacementTypeAttribute), false).Cast<AssetPlacementTypeAttribute>().FirstOrDefault())?.Name;

		/// <summary>
		/// Subclasses may point at another object; a null source makes PlacementName null.
		/// </summary>
		protected virtual object PlacementNameSource { get => this; }
	}
}
