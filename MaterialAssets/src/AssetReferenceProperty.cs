/*
 * Wraps a Revit reference asset property, adding no value accessor and passing the property only
 * to the base wrapper.
 */
namespace MaterialAssets {
	using Autodesk.Revit.Utility;

	public class AssetReferenceProperty : AssetPropertyWrapper, IReferenceProperty, IAssetProperty {
		public AssetReferenceProperty(AssetPropertyReference property) : base(property) {
		}
	}
}
