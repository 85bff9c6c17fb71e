/*
 * Renders a Revit rendering asset as an indented text dump: the asset name, then one line per
 * property with its value and a type tag. Nesting goes two spaces deeper both for connected
 * properties and for properties that are themselves property sets. The thread culture is switched
 * to invariant while the text is built, so numbers always use a dot separator, and the finally
 * block restores it even if formatting throws. GetValueOf picks the format for each property type,
 * using round-trip "R" formatting so floating values print without precision loss.
 */
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using Autodesk.Revit.DB.Visual;

namespace Eltador.Revit.Plugin.Materials
{
	public static class AssetDebugger
	{
		public static string GetDebugString(Asset asset)
		{
			// Saved so that the caller's culture is put back after the invariant-culture
			// formatting below.
			var originalCulture = Thread.CurrentThread.CurrentCulture;
			Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;

			try
			{
				var result = new StringBuilder();
				result.AppendLine("Asset: " + asset.Name);
				AddProperties(asset, result, 0);
				return result.ToString();
			}
			finally
			{
				Thread.CurrentThread.CurrentCulture = originalCulture;
			}
		}

		private static void AddProperties(AssetProperties asset, StringBuilder result, int indent)
		{
			int propertiesCount = asset.Size;
			for (int i = 0; i < propertiesCount; ++i)
				AddProperty(asset.Get(i), result, indent);
		}

		private static void AddProperty(AssetProperty property, StringBuilder result, int indent)
		{
			// The indent is a count of spaces, for example 4 for properties two levels below the
			// asset.
			string space = new('\x20', indent);
			result.AppendLine($"{space}{property.Name}: {GetValueOf(property)}");
			foreach (var connectedProperty in property.GetAllConnectedProperties())
				AddProperty(connectedProperty, result, indent + 2);

			// A property that is itself a property set has its children listed after its connected
			// properties, at the same deeper indent.
			if (property is AssetProperties cs)
				AddProperties(cs, result, indent + 2);
		}

		private static string GetValueOf(AssetProperty property)
		{
			switch (property)
			{
				case AssetPropertyBoolean b: return $"{b.Value} (bool)";
				case AssetPropertyDouble d: return $"{d.Value:R} (double)";
				case AssetPropertyFloat f: return $"{f.Value:R} (float)";
				case AssetPropertyDistance distance:
					string unit = distance.GetUnitAsString();
					return $"{distance.Value:R} ({unit})";
				case AssetPropertyEnum e: return $"{e.Value} (enum)";
				case AssetPropertyInteger i: return $"{i.Value} (int)";
				case AssetPropertyInt64 l: return $"{l.Value} (long)";
				case AssetPropertyUInt64 ul: return $"{ul.Value} (ulong)";
				case AssetPropertyString s: return $"{s.Value} (string)";
				// The 2d array is indexed directly, while the 3d and 4d cases go through
				// GetValueAsDoubles and join every component with " / ".
				case AssetPropertyDoubleArray2d d2: return $"[{d2.Value[0]:R} / {d2.Value[1]:R}]";
				case AssetPropertyDoubleArray3d d3: return $"[{string.Join(" / ", d3.GetValueAsDoubles().Select(x => x.ToString("R")))}]";
				case AssetPropertyDoubleArray4d d4: return $"[{string.Join(" / ", d4.GetValueAsDoubles().Select(x => x.ToString("R")))}]";
				// Any other property type falls back to its ToString output, without a type tag.
				default: return property.ToString();
			}
		}
	}
}
