/*
 * Adapts a Revit enumeration asset property, reporting its value as a raw Int32 with no mapping to
 * named members.
 */
namespace MaterialAssets {
	using Autodesk.Revit.Utility;
	using System;

	public class AssetEnumProperty : AssetPropertyWrapper, IEnumProperty, IAssetProperty {
		private readonly AssetPropertyEnum property;

		public AssetEnumProperty(AssetPropertyEnum property) : base(property) {
			this.property = property;
		}

		public Int32 PropertyValue {
			get {
				return this.property.Value;
			}
		}
	}
}
