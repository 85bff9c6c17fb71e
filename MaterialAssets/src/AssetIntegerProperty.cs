/*
 * Adapts a Revit integer asset property, reading its Int32 value from the wrapped Revit object on
 * every access, without caching.
 */
namespace MaterialAssets {
	using Autodesk.Revit.Utility;
	using System;

	public class AssetIntegerProperty : AssetPropertyWrapper, IIntegerProperty, IAssetProperty {
		private readonly AssetPropertyInteger property;

		public AssetIntegerProperty(AssetPropertyInteger property) : base(property) {
			this.property = property;
		}

		public Int32 PropertyValue {
			get {
				return this.property.Value;
			}
		}
	}
}
