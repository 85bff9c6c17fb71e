/*
 * Adapts Revit visual-asset property objects to the program's own property interfaces, with one
 * wrapper class per property kind. It also exposes a Revit AssetSet as a sequence of wrapped
 * assets. Each wrapper passes the Revit object to the AssetPropertyWrapper base, and all but the
 * reference wrapper also keep a typed field for their value accessor. Values are fetched from the
 * Revit object on every access, not captured at construction.
 */
using Autodesk.Revit.DB.Visual;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Assets
{
	public class EnumProperty : AssetPropertyWrapper, IEnumProperty, IAssetProperty {
		/// <summary>
		/// Kept with its concrete Revit type so Value can read the enum's integer directly, without
		/// casting whatever the base holds.
		/// </summary>
		private readonly AssetPropertyEnum property;
		public EnumProperty (AssetPropertyEnum property): base (property) {
			this.property = property;
		}
		public int Value {
			get {
				return property.Value;
			}
		}
	}
	public class FloatProperty : AssetPropertyWrapper, IFloatProperty, IAssetProperty {
		private readonly AssetPropertyFloat property;
		public FloatProperty (AssetPropertyFloat property): base (property) {
			this.property = property;
		}
		public float Value {
			get {
				return property.Value;
			}
		}
	}
	public class FloatArrayProperty : AssetPropertyWrapper, IFloatArrayProperty, IAssetProperty {
		private readonly AssetPropertyFloatArray property;
		public FloatArrayProperty (AssetPropertyFloatArray property): base (property) {
			this.property = property;
		}
		/// <summary>
		/// Calls GetValue on each access, so every read fetches the list from the Revit property
		/// again.
		/// </summary>
		public IList<float> FloatValues {
			get {
				return property.GetValue ();
			}
		}
	}
	/// <summary>
	/// Keeps no typed field and adds no accessor, so it exposes only what the base class provides.
	/// </summary>
	public class ReferenceProperty : AssetPropertyWrapper, IReferenceProperty, IAssetProperty {
		public ReferenceProperty (AssetPropertyReference property): base (property) {
		}
	}
	public class StringProperty : AssetPropertyWrapper, IStringProperty, IAssetProperty {
		private readonly AssetPropertyString property;
		public StringProperty (AssetPropertyString property): base (property) {
			this.property = property;
		}
		public string Value {
			get {
				return property.Value;
			}
		}
	}
	public class IntegerProperty : AssetPropertyWrapper, IIntegerProperty, IAssetProperty {
		private readonly AssetPropertyInteger property;
		public IntegerProperty (AssetPropertyInteger property): base (property) {
			this.property = property;
		}
		public int Value {
			get {
				return property.Value;
			}
		}
	}
	public class UInt64Property : AssetPropertyWrapper, IUInt64Property, IAssetProperty {
		private readonly AssetPropertyUInt64 property;
		public UInt64Property (AssetPropertyUInt64 property): base (property) {
			this.property = property;
		}
		public UInt64 Value {
			get {
				return property.Value;
			}
		}
	}
	public class Int64Property : AssetPropertyWrapper, IInt64Property, IAssetProperty {
		private readonly AssetPropertyInt64 property;
		public Int64Property (AssetPropertyInt64 property): base (property) {
			this.property = property;
		}
		public Int64 Value {
			get {
				return property.Value;
			}
		}
	}
	public class DoubleArray4dProperty : AssetPropertyWrapper, IDoubleArrayProperty, IAssetProperty {
		private readonly AssetPropertyDoubleArray4d property;
		public DoubleArray4dProperty(AssetPropertyDoubleArray4d property): base (property) {
			this.property = property;
		}
		/// <summary>
		/// Goes through GetValueAsDoubles, so callers get the four-component value as a list of
		/// doubles.
		/// </summary>
		public IList<double> DoubleValues {
			get {
				return property.GetValueAsDoubles ();
			}
		}
	}
	public class AssetCollection : IAssetSet, IEnumerable<IAsset> {
		private readonly AssetSet assetSet;
		public AssetCollection (AssetSet assetSet) {
			this.assetSet = assetSet;
		}
		public IEnumerator<IAsset> GetEnumerator () {
			// OfType<Asset> skips any set element that isn't an Asset. Each pass creates fresh
			// AssetWrapper objects, so two enumerations never yield the same wrapper instances.
			foreach (var asset in assetSet.OfType<Asset>()) {
				yield return new AssetWrapper(asset);
			}
		}
		/// <summary>
		/// Delegates to the generic enumerator so both enumeration paths produce the same wrapped
		/// sequence.
		/// </summary>
		IEnumerator IEnumerable.GetEnumerator () {
			return GetEnumerator ();
		}
	}
}
