/*
 * Adapts a Revit unsigned 64-bit asset property, reading its UInt64 value from the wrapped Revit
 * object on every access.
 */
namespace MaterialAssets {
	using Autodesk.Revit.Utility;
	using System;

	public class AssetUInt64Property : AssetPropertyWrapper, IUInt64Property, IAssetProperty {
		private readonly AssetPropertyUInt64 property;

		public AssetUInt64Property(AssetPropertyUInt64 property) : base(property) {
			this.property = property;
		}

		public UInt64 PropertyValue {
			get {
				return this.property.Value;
			}
		}
	}
}
