/*
 * Adapts a Revit float asset property, reading its Single value from the wrapped Revit object on
 * every access, without caching.
 */
namespace MaterialAssets {
	using Autodesk.Revit.Utility;
	using System;

	public class AssetFloatProperty : AssetPropertyWrapper, IFloatProperty, IAssetProperty {
		private readonly AssetPropertyFloat property;

		public AssetFloatProperty(AssetPropertyFloat property) : base(property) {
			this.property = property;
		}

		public Single PropertyValue {
			get {
				return this.property.Value;
			}
		}
	}
}
