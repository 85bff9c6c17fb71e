/*
 * Reads a material's built-in parameter as a boxed value.
 */
using Autodesk.Revit.DB;

namespace MaterialConversion {
	/// <summary>
	///   This class defines extension methods for Revit materials.
	/// </summary>
	public static class MaterialExtensions {
		/// <summary>
		/// Returns a double, ElementId, int or string according to the storage type, or the
		/// formatted value string for None. Returns null when the parameter is absent or reading it
		/// throws.
		/// </summary>
		public static object GetParameterValue(this Material m, BuiltInParameter parameter) {
			try {
				Parameter param = m.get_Parameter(parameter);
				if (param != null) {
					switch (param.StorageType) {
						case StorageType.Double:
							return param.AsDouble();
						case StorageType.ElementId:
							return param.AsElementId();
						case StorageType.Integer:
							return param.AsInteger();
						case StorageType.None:
							return param.AsValueString();
						case StorageType.String:
							return param.AsString();
					}
				}
					
				return null;
			} catch {
				return null;
			}
		}
    }
}
