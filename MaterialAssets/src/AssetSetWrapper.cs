/*
 * Presents a Revit asset set as an enumerable of IAsset, wrapping each Revit asset lazily as the
 * caller iterates rather than up front.
 */
namespace MaterialAssets {
	using System.Collections.Generic;
	using System.Linq;

	public class AssetSetWrapper : IAssetList, IEnumerable<IAsset> {
		private readonly global::Autodesk.Revit.Utility.AssetSet assetSet;

		public AssetSetWrapper(global::Autodesk.Revit.Utility.AssetSet assetSet) {
			this.assetSet = assetSet;
		}

		public IEnumerator<IAsset> GetEnumerator() {
			// OfType silently skips any element of the set that is not an Asset, and every new
			// enumeration builds fresh wrapper objects.
			IEnumerable<global::Autodesk.Revit.Utility.Asset> assets = this.assetSet.OfType<global::Autodesk.Revit.Utility.Asset>();
			foreach (global::Autodesk.Revit.Utility.Asset u in assets) {
				yield return new AssetWrapper(u);
			}
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
			return this.GetEnumerator();
		}
	}
}
