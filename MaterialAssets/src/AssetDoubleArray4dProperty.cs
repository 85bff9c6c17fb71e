/*
 * Adapts a Revit four-component double-array asset property to a plain list of doubles.
 */
namespace MaterialAssets {
	using Autodesk.Revit.Utility;
	using System.Collections.Generic;

	public class AssetDoubleArray4dProperty : AssetPropertyWrapper, IDoubleArrayProperty, IAssetProperty {
		private readonly AssetPropertyDoubleArray4d property;

		public AssetDoubleArray4dProperty(AssetPropertyDoubleArray4d property) : base(property) {
			this.property = property;
		}

		public IList<double> PropertyValues {
			get {
				global::Autodesk.Revit.DB.DoubleArray doubles = this.property.Value;
				// Each read copies indices 0 to 3 into a new array, so changes to the returned
				// list never reach the asset.
				double[] d = new double[] { doubles[0], doubles[1], doubles[2], doubles[3] };
				return d;
			}
		}
	}
}
