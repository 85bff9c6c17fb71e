/*
 * Adapts a Revit string asset property, reading its String value from the wrapped Revit object on
 * every access, without caching.
 */
namespace MaterialAssets {
	using Autodesk.Revit.Utility;
	using System;

	public class AssetStringProperty : AssetPropertyWrapper, IStringProperty, IAssetProperty {
		private readonly AssetPropertyString property;

		public AssetStringProperty(AssetPropertyString property) : base(property) {
			this.property = property;
		}

		public String PropertyValue {
			get {
				return this.property.Value;
			}
		}
	}
}
