/*
 * Adapts a Revit float-array asset property to a list of Single values for the shared float-array
 * interface.
 */
namespace MaterialAssets {
	using Autodesk.Revit.Utility;
	using System;
	using System.Collections.Generic;

	public class AssetFloatArrayProperty : AssetPropertyWrapper, IFloatArrayProperty, IAssetProperty {
		private readonly AssetPropertyFloatArray property;

		public AssetFloatArrayProperty(AssetPropertyFloatArray property) : base(property) {
			this.property = property;
		}

		public IList<Single> PropertyValues {
			get {
				// Returns whatever list GetValue yields; no copy is made here, unlike the
				// four-element double wrapper.
				return this.property.GetValue();
			}
		}
	}
}
