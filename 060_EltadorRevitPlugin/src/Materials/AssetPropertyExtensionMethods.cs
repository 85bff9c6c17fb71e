namespace Eltador.Revit.Plugin.Materials
{
  using System;
  using Autodesk.Revit.DB;
  using Autodesk.Revit.DB.Visual;
  using GlmSharp;

  /// <summary>
  /// Enables getting the value of an AssetProperty as a typed Nullable.
  /// </summary>
  public static class AssetPropertyExtensionMethods
  {
    /// <summary>
    /// Parses the value of an <see cref="AssetPropertyEnum"/> or of an <see cref="AssetPropertyInteger"/> to T.
    /// </summary>
    /// <typeparam name="T">Enum value type.</typeparam>
    /// <param name="assetProperty">The asset property to parse.</param>
    /// <returns>null if the parsing failed.</returns>
    public static T? ParseEnum<T>(this AssetProperty assetProperty)
      where T : struct, Enum
    {
      // Integer is tested before Enum, so both kinds map through the same integer-to-T lookup.
      if (assetProperty is AssetPropertyInteger intProp)
      {
        return EnumTools<T>.FromInt(intProp.Value);
      }
      else if (assetProperty is AssetPropertyEnum enumProp)
      {
        return EnumTools<T>.FromInt(enumProp.Value);
      }

      return null;
    }

    /// <summary>
    /// Parses the value of an <see cref="AssetPropertyInteger"/> as int or null if the parsing failed.
    /// </summary>
    /// <param name="assetProperty">The asset property to parse.</param>
    /// <returns>null if the parsing failed.</returns>
    public static int? ParseInt(this AssetProperty assetProperty)
    {
      return (assetProperty as AssetPropertyInteger)?.Value;
    }

    /// <summary>
    /// Parses the value of an <see cref="AssetPropertyInt64"/> as long or null if the parsing failed.
    /// </summary>
    /// <param name="assetProperty">The asset property to parse.</param>
    /// <returns>null if the parsing failed.</returns>
    public static long? ParseLong(this AssetProperty assetProperty)
    {
      return (assetProperty as AssetPropertyInt64)?.Value;
    }

    /// <summary>
    /// Parses the value of an <see cref="AssetPropertyBoolean"/> or <see cref="AssetPropertyInteger"/> or <see cref="AssetPropertyInt64"/> or <see cref="AssetPropertyEnum"/> as bool or null if the parsing failed.
    /// </summary>
    /// <param name="assetProperty">The asset property to parse.</param>
    /// <returns>null if the parsing failed.</returns>
    public static bool? ParseBoolean(this AssetProperty assetProperty)
    {
      // Any non-zero integer, long or enum value counts as true, e.g. 2 or -1 give true, 0 gives
      // false.
      if (assetProperty is AssetPropertyBoolean boolProp)
      {
        return boolProp.Value;
      }
      else if (assetProperty is AssetPropertyInteger intProp)
      {
        return intProp.Value != 0;
      }
      else if (assetProperty is AssetPropertyInt64 int64Prop)
      {
        return int64Prop.Value != 0;
      }
      else if (assetProperty is AssetPropertyEnum enumProp)
      {
        return enumProp.Value != 0;
      }

      return null;
    }

    /// <summary>
    /// Parses the value of an <see cref="AssetPropertyDouble"/> or <see cref="AssetPropertyFloat"/> as double or null if the parsing failed.
    /// </summary>
    /// <param name="assetProperty">The asset property to parse.</param>
    /// <returns>null if the parsing failed.</returns>
    public static double? ParseDouble(this AssetProperty assetProperty)
    {
      if (assetProperty is AssetPropertyDouble doubleProp)
      {
        return doubleProp.Value;
      }
      else if (assetProperty is AssetPropertyFloat floatProp)
      {
        // The float is widened to double, so the result can carry float rounding.
        return floatProp.Value;
      }

      return null;
    }

    /// <summary>
    /// Parses the value of an <see cref="AssetPropertyDistance"/> as feet or null if the parsing failed.
    /// </summary>
    /// <param name="assetProperty">The asset property to parse.</param>
    /// <param name="logger">The logger for logging exceptions.</param>
    /// <returns>null if the parsing failed.</returns>
    public static double? ParseDistance(this AssetProperty assetProperty, ILogger logger)
    {
      // Unlike the other parsers, a matching type always yields a number: a failed conversion
      // falls back to the raw value.
      if (assetProperty is AssetPropertyDistance distanceProp)
      {
        return distanceProp.ConvertDistanceToFeet(logger);
      }

      return null;
    }

    /// <summary>
    /// Parses the value of an <see cref="AssetPropertyString"/> or null if the parsing failed.
    /// </summary>
    /// <param name="assetProperty">The asset property to parse.</param>
    /// <returns>null if the parsing failed.</returns>
    public static string? ParseString(this AssetProperty assetProperty)
    {
      if (assetProperty is AssetPropertyString stringProp)
      {
        return stringProp.Value;
      }

      return null;
    }

    /// <summary>
    /// Parses the value of an <see cref="AssetPropertyString"/> to (unicode) bytes or null if the parsing failed.
    /// </summary>
    /// <param name="assetProperty">The asset property to parse.</param>
    /// <returns>null if the parsing failed.</returns>
    public static byte[]? ParseByteArray(this AssetProperty assetProperty)
    {
      // The string is encoded as UTF-16 little-endian, two bytes per character, so "ab" gives four
      // bytes; an empty string gives an empty array.
      if (assetProperty is AssetPropertyString byteArray)
      {
        return System.Text.Encoding.Unicode.GetBytes(byteArray.Value);
      }

      return null;
    }

    /// <summary>
    /// Parses the value of an <see cref="AssetPropertyDoubleArray2d"/> to a dvec2 or null if the parsing failed.
    /// </summary>
    /// <param name="assetProperty">The asset property to parse.</param>
    /// <returns>null if the parsing failed.</returns>
    public static dvec2? ParseDvec2(this AssetProperty assetProperty)
    {
      if (assetProperty is AssetPropertyDoubleArray2d doubleArray2d)
      {
        var array = doubleArray2d.Value;
        // Assumes the value holds at least two entries; fewer throws rather than returning null.
        return new dvec2(array[0], array[1]);
      }

      return null;
    }

    /// <summary>
    /// Parses the value of an <see cref="AssetPropertyDoubleArray3d"/> or <see cref="AssetPropertyDoubleArray4d"/> to a dvec3 or null if the parsing failed.
    /// </summary>
    /// <param name="assetProperty">The asset property to parse.</param>
    /// <returns>null if the parsing failed.</returns>
    public static dvec3? ParseDvec3(this AssetProperty assetProperty)
    {
      System.Collections.Generic.IList<double>? array;

      if (assetProperty is AssetPropertyDoubleArray3d doubleArray3d)
      {
        array = doubleArray3d.GetValueAsDoubles();
      }
      else if (assetProperty is AssetPropertyDoubleArray4d doubleArray4d)
      {
        // A 4d value keeps only its first three entries, so an RGBA colour loses its alpha.
        array = doubleArray4d.GetValueAsDoubles();
      }
      else
      {
        return null;
      }

      // Indexing assumes at least three entries; a shorter list throws.
      return new dvec3(array[0], array[1], array[2]);
    }

    /// <summary>
    /// Converts the value of a <see cref="AssetPropertyDistance"/> to feet.
    /// </summary>
    /// <param name="distance">Prop to convert.</param>
    /// <param name="logger">The logger for logging exceptions.</param>
    /// <returns>The converted value, or <see cref="AssetPropertyDistance.Value"/> in case of error.</returns>
    public static double ConvertDistanceToFeet(this AssetPropertyDistance distance, ILogger logger)
    {
      // On failure the raw value is returned unconverted, so callers cannot tell a converted value
      // from a fallback apart from the logged entry.
      try
      {
        return UnitUtils.Convert(distance.Value, distance.GetUnitSpecification(), UnitSpecification.Feet);
      }
      catch (Exception ex)
      {
        // The unit text is read again here, and a throw from it would leave this handler.
        logger.LogException(ex, $"Converting UnitType ({distance.GetUnitAsString()}) to Feet threw an exception.", LogLevel.Fatal);

        return distance.Value;
      }
    }

    /// <summary>
    /// Tries to parse as color.
    /// </summary>
    /// <param name="property">The property to parse.</param>
    /// <returns>The color if successful.</returns>
    public static dvec3? ParseColor(this AssetProperty property)
    {
      // Any 3d or 4d double array is accepted as a colour; no range check is made on the
      // components.
      return property.ParseDvec3();
    }
  }
}
