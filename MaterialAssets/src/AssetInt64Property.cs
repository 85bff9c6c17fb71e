/*
 * Adapts a Revit 64-bit integer asset property, reading its Int64 value from the wrapped Revit
 * object on every access.
 */
namespace MaterialAssets {
	using Autodesk.Revit.Utility;
	using System;

	public class AssetInt64Property : AssetPropertyWrapper, IInt64Property, IAssetProperty {
		private readonly AssetPropertyInt64 property;

		public AssetInt64Property(AssetPropertyInt64 property) : base(property) {
			this.property = property;
		}

		public Int64 PropertyValue {
			get {
				return this.property.Value;
			}
		}
	}
}
