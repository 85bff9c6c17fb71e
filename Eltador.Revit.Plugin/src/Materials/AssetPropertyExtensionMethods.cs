/*
 * Reads a single AssetProperty into a plain .NET or GlmSharp value. Each Parse method
 * pattern-matches the property against the Revit property classes it accepts and returns null for
 * any other type, so callers can probe a property without knowing its type. Distances go through
 * ConvertDistanceToFeet, which converts from the property's own unit with UnitUtils. If that
 * conversion throws, it logs the exception and returns the unconverted value. ParseColor reads a
 * color as the first three components of a 3D or 4D double array, using ParseDvec3.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Visual;
using GlmSharp;

namespace Eltador.Revit.Plugin.Materials;

public static class AssetPropertyExtensionMethods
{
	/// <summary>
	/// Integer and enum properties both supply an int, and the mapping to T is left to EnumTools.
	/// </summary>
	public static T? ParseEnum<T>(this AssetProperty assetProperty) where T : struct, Enum
	{
		if (assetProperty is AssetPropertyInteger integer)
		{
			int intValue = integer.Value;
			return EnumTools<T>.FromInt(intValue);
		}
		if (assetProperty is AssetPropertyEnum enumProperty)
		{
			int intValue2 = enumProperty.Value;
			return EnumTools<T>.FromInt(intValue2);
		}
		return null;
	}

	public static int? ParseInt(this AssetProperty assetProperty)
	{
		// Only 32-bit integer properties match here; 64-bit ones are read by ParseLong.
		if (!(assetProperty is AssetPropertyInteger integer))
		{
			return null;
		}
		return integer.Value;
	}

	public static long? ParseLong(this AssetProperty assetProperty)
	{
		if (!(assetProperty is AssetPropertyInt64 integer))
		{
			return null;
		}
		return integer.Value;
	}

	/// <summary>
	/// Numeric kinds map zero to false and any other value to true, so an enum value of 2 gives
	/// true.
	/// </summary>
	public static bool? ParseBoolean(this AssetProperty assetProperty)
	{
		if (assetProperty is AssetPropertyBoolean boolean)
		{
			return boolean.Value;
		}
		if (assetProperty is AssetPropertyInteger integer)
		{
			return integer.Value != 0;
		}
		if (assetProperty is AssetPropertyInt64 int64)
		{
			return int64.Value != 0;
		}
		if (assetProperty is AssetPropertyEnum enumProperty)
		{
			return enumProperty.Value != 0;
		}
		return null;
	}

	public static double? ParseDouble(this AssetProperty assetProperty)
	{
		if (assetProperty is AssetPropertyDouble dbl)
		{
			return dbl.Value;
		}
		if (assetProperty is AssetPropertyFloat flt)
		{
			// The float is widened to double, so 0.1f comes back as 0.100000001490116…, not 0.1.
			return flt.Value;
		}
		return null;
	}

	public static double? ParseDistance(this AssetProperty assetProperty, ILogger logger)
	{
		if (assetProperty is AssetPropertyDistance distance)
		{
			return distance.ConvertDistanceToFeet(logger);
		}
		return null;
	}

	public static string? ParseString(this AssetProperty assetProperty)
	{
		if (assetProperty is AssetPropertyString str)
		{
			return str.Value;
		}
		return null;
	}

	public static byte[]? ParseByteArray(this AssetProperty assetProperty)
	{
		if (assetProperty is AssetPropertyString str)
		{
			// Encoding.Unicode is UTF-16 little-endian with two bytes per character, so "ab"
			// yields four bytes.
			return Encoding.Unicode.GetBytes(str.Value);
		}
		return null;
	}

	public static dvec2? ParseDvec2(this AssetProperty assetProperty)
	{
		if (assetProperty is AssetPropertyDoubleArray2d array)
		{
			DoubleArray values = array.Value;
			return new dvec2(values[0], values[1]);
		}
		return null;
	}

	/// <summary>
	/// A 4D array loses its fourth value: [0.2, 0.4, 0.6, 1.0] gives dvec3(0.2, 0.4, 0.6).
	/// </summary>
	public static dvec3? ParseDvec3(this AssetProperty assetProperty)
	{
		IList<double> values;
		if (!(assetProperty is AssetPropertyDoubleArray3d array3d))
		{
			if (!(assetProperty is AssetPropertyDoubleArray4d array4d))
			{
				return null;
			}
			values = array4d.GetValueAsDoubles();
		}
		else
		{
			values = array3d.GetValueAsDoubles();
		}
		return new dvec3(values[0], values[1], values[2]);
	}

	public static double ConvertDistanceToFeet(this AssetPropertyDistance distance, ILogger logger)
	{
		try
		{
			return UnitUtils.Convert(distance.Value, distance.GetUnitSpecification(), UnitSpecification.Feet);
		}
		catch (Exception exception)
		{
			LoggerExtensionMethods.LogException(logger, exception, "Converting UnitType (" + distance.GetUnitAsString() + ") to Feet threw an exception.", LogLevel.Error);
			// After a failed conversion the result is in the property's original unit, not feet,
			// so the caller cannot tell the two cases apart.
			return distance.Value;
		}
	}

	/// <summary>
	/// For a four-component color the alpha is dropped.
	/// </summary>
	public static dvec3? ParseColor(this AssetProperty property)
	{
		return property.ParseDvec3();
	}
}
