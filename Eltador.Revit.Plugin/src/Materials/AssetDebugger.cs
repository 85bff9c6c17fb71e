/*
 * Renders a Revit visual Asset as indented text, one line per property showing its name, its value
 * and a type tag. GetDebugString switches the thread culture to invariant while it formats, and
 * restores it in a finally block even if formatting throws. AddProperties walks a property
 * collection by index and hands each item to AddProperty. AddProperty writes the property's line,
 * then recurses into its connected properties and, when the property is itself a collection, into
 * its sub-properties, indenting each nested level two more spaces.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using Autodesk.Revit.DB.Visual;

namespace Eltador.Revit.Plugin.Materials;

public static class AssetDebugger
{
	public static string GetDebugString(Asset asset)
	{
		// The caller's culture is saved here so the finally block can put it back.
		CultureInfo currentCulture = Thread.CurrentThread.CurrentCulture;
		// With the invariant culture, interpolated numbers always use a dot as the decimal
		// separator (0.5, never 0,5), whatever the user's locale.
		Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
		try
		{
			StringBuilder sb = new StringBuilder();
			sb.AppendLine($"Asset: {((AssetProperty)asset).Name}");
			// The root's own properties start at indent 0, directly under the heading line.
			AddProperties(asset, sb, 0);
			return sb.ToString();
		}
		finally
		{
			Thread.CurrentThread.CurrentCulture = currentCulture;
		}
	}

	private static void AddProperties(AssetProperties asset, StringBuilder result, int indent)
	{
		int size = asset.Size;
		for (int i = 0; i < size; i++)
		{
			AssetProperty property = asset.Get(i);
			AddProperty(property, result, indent);
		}
	}

	/// <summary>
	/// Example: a property at indent 2 is printed with two leading spaces, its connected properties
	/// with four, and their children with six.
	/// </summary>
	private static void AddProperty(AssetProperty property, StringBuilder result, int indent)
	{
		string indentation = new string(' ', indent);
		result.AppendLine($"{indentation}{property.Name}: {GetValueOf(property)}");
		IList<AssetProperty> allConnectedProperties = property.GetAllConnectedProperties();
		foreach (AssetProperty connectedProperty in allConnectedProperties)
		{
			AddProperty(connectedProperty, result, indent + 2);
		}
		// Sub-properties are printed after the connected properties, so a property's connections
		// appear before its nested members.
		AssetProperties subProperties = property as AssetProperties;
		if (subProperties != null)
		{
			AddProperties(subProperties, result, indent + 2);
		}
	}

	/// <summary>
	/// The type checks run in order and the first match wins; anything unmatched falls back to the
	/// property's own ToString.
	/// </summary>
	private static string GetValueOf(AssetProperty property)
	{
		if (property is AssetPropertyBoolean boolean)
		{
			return $"{boolean.Value} (bool)";
		}
		if (property is AssetPropertyDouble dbl)
		{
			// The "R" round-trip format prints enough digits for the text to parse back to the
			// same value.
			return $"{dbl.Value:R} (double)";
		}
		if (property is AssetPropertyFloat flt)
		{
			return $"{flt.Value:R} (float)";
		}
		if (property is AssetPropertyDistance distance)
		{
			string unitAsString = distance.GetUnitAsString();
			return $"{distance.Value:R} ({unitAsString})";
		}
		if (property is AssetPropertyEnum enumProp)
		{
			return $"{enumProp.Value} (enum)";
		}
		if (property is AssetPropertyInteger integer)
		{
			return $"{integer.Value} (int)";
		}
		if (property is AssetPropertyInt64 int64)
		{
			return $"{int64.Value} (long)";
		}
		if (property is AssetPropertyUInt64 uint64)
		{
			return $"{uint64.Value} (ulong)";
		}
		if (property is AssetPropertyString str)
		{
			return str.Value + " (string)";
		}
		if (property is AssetPropertyDoubleArray2d a2)
		{
			// Array values carry no type tag, unlike the scalar cases above.
			return $"[{a2.Value[0]:R} / {a2.Value[1]:R}]";
		}
		if (property is AssetPropertyDoubleArray3d a3)
		{
			return "[" + string.Join(" / ", a3.GetValueAsDoubles().Select((double x) => x.ToString("R"))) + "]";
		}
		if (property is AssetPropertyDoubleArray4d a4)
		{
			return "[" + string.Join(" / ", a4.GetValueAsDoubles().Select((double x) => x.ToString("R"))) + "]";
		}
		return property.ToString();
	}
}
