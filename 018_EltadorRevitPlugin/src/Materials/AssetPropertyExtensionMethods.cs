using System;
using System.Collections.Generic;
using System.Text;
using Autodesk.Revit.DB;
using Autodesk.Revit.Utility;
using GlmSharp;

namespace Eltador.Revit.Plugin.Materials
{
    ///<summary>
    ///    Extension methods for the AssetProperty class.
    ///</summary>
    public static class AssetPropertyExtensionMethods
    {
        ///<summary>
        ///    Parses an enum value out of this asset property if possible, otherwise null.
        ///</summary>
        ///<typeparam name="T">The type of enum.</typeparam>
        public static T? ParseEnum<T>(this AssetProperty assetProperty)
            where T : struct, Enum
        {
            // Integer is tried before enum; EnumTools decides how an int outside the enum's range
            // is handled.
            AssetPropertyInteger integer = assetProperty as AssetPropertyInteger;
            if (integer != null)
            {
                return EnumTools<T>.FromInt(integer.Value);
            }

            AssetPropertyEnum enumInt = assetProperty as AssetPropertyEnum;
            if (enumInt != null)
            {
                return EnumTools<T>.FromInt(enumInt.Value);
            }

            return null;
        }

        ///<summary>
        ///    Parses an int value out of this asset property if possible, otherwise null.
        ///</summary>
        public static int? ParseInt(this AssetProperty assetProperty)
        {
            AssetPropertyInteger assetValue = assetProperty as AssetPropertyInteger;
            return assetValue?.Value;
        }

        ///<summary>
        ///    Parses a long value out of this asset property if possible, otherwise null.
        ///</summary>
        public static long? ParseLong(this AssetProperty assetProperty)
        {
            AssetPropertyInt64 assetValue = assetProperty as AssetPropertyInt64;
            return assetValue?.Value;
        }

        ///<summary>
        ///    Parses a bool value out of this asset property if possible, otherwise null.
        ///</summary>
        public static bool? ParseBoolean(this AssetProperty assetProperty)
        {
            AssetPropertyBoolean assetValueBoolean = assetProperty as AssetPropertyBoolean;
            if (assetValueBoolean != null)
            {
                return assetValueBoolean.Value;
            }

            AssetPropertyInteger assetValueInteger = assetProperty as AssetPropertyInteger;
            if (assetValueInteger != null)
            {
                return assetValueInteger.Value != 0;
            }

            AssetPropertyInt64 assetValueLong = assetProperty as AssetPropertyInt64;
            if (assetValueLong != null)
            {
                return assetValueLong.Value != 0;
            }

            AssetPropertyEnum assetValueEnum = assetProperty as AssetPropertyEnum;
            if (assetValueEnum != null)
            {
                return assetValueEnum.Value != 0;
            }

            return null;
        }

        ///<summary>
        ///    Parses a double value out of this asset property if possible, otherwise null.
        ///</summary>
        public static double? ParseDouble(this AssetProperty assetProperty)
        {
            AssetPropertyDouble assetValueDouble = assetProperty as AssetPropertyDouble;
            if (assetValueDouble != null)
            {
                return assetValueDouble.Value;
            }

            AssetPropertyFloat assetValueFloat = assetProperty as AssetPropertyFloat;
            if (assetValueFloat != null)
            {
                // A float widens to double without loss of range, though it keeps only float
                // precision.
                return assetValueFloat.Value;
            }

            return null;
        }

        ///<summary>
        ///    Parses a distance value out of this asset property if possible, otherwise null.
        ///</summary>
        public static double? ParseDistance(this AssetProperty assetProperty, ILogger logger)
        {
            AssetPropertyDistance assetValue = assetProperty as AssetPropertyDistance;
            if (assetValue != null)
            {
                return assetValue.ConvertDistanceToFeet(logger);
            }

            return null;
        }

        ///<summary>
        ///    Parses a string value out of this asset property if possible, otherwise null.
        ///</summary>
        public static string ParseString(this AssetProperty assetProperty)
        {
            AssetPropertyString assetValue = assetProperty as AssetPropertyString;
            if (assetValue != null)
            {
                return assetValue.Value;
            }

            return null;
        }

        ///<summary>
        ///    Parses a byte array value out of this asset property if possible, otherwise null.
        ///</summary>
        public static byte[] ParseByteArray(this AssetProperty assetProperty)
        {
            AssetPropertyString assetValue = assetProperty as AssetPropertyString;
            if (assetValue != null)
            {
                // UTF-16 encoding, two bytes per character, so "ab" becomes four bytes; an empty
                // string gives an empty array.
                return Encoding.Unicode.GetBytes(assetValue.Value);
            }

            return null;
        }

        ///<summary>
        ///    Parses a dvec2 value out of this asset property if possible, otherwise null.
        ///</summary>
        public static dvec2? ParseDvec2(this AssetProperty assetProperty)
        {
            AssetPropertyDoubleArray2d assetValue = assetProperty as AssetPropertyDoubleArray2d;
            if (assetValue != null)
            {
                DoubleArray value = assetValue.Value;
                // Takes the first two entries; an array shorter than two elements throws.
                return new dvec2(value[0], value[1]);
            }

            return null;
        }

        ///<summary>
        ///    Parses a dvec3 value out of this asset property if possible, otherwise null.
        ///</summary>
        public static dvec3? ParseDvec3(this AssetProperty assetProperty)
        {
            IList<double> values;
            AssetPropertyDoubleArray3d assetValue3 = assetProperty as AssetPropertyDoubleArray3d;
            if (assetValue3 != null)
            {
                values = RevitMultiVersion.GetValueAsDoubles(assetValue3);
            }
            else
            {
                AssetPropertyDoubleArray4d assetValue4 = assetProperty as AssetPropertyDoubleArray4d;
                if (assetValue4 != null)
                {
                    values = RevitMultiVersion.GetValueAsDoubles(assetValue4);
                }
                else
                {
                    return null;
                }
            }

            // Assumes at least three values; a shorter list throws.
            return new dvec3(values[0], values[1], values[2]);
        }

        ///<summary>
        ///    Converts an asset property distance specification to feet.
        ///</summary>
        public static double ConvertDistanceToFeet(this AssetPropertyDistance distance, ILogger logger)
        {
            try
            {
                // The unit specification is cast to DisplayUnitType and converted with
                // UnitUtils.Convert, so 12 in inches becomes 1.0 foot.
                return UnitUtils.Convert(distance.Value, (DisplayUnitType)distance.GetUnitSpecification(), UnitSpecification.Feet);
            }
            catch (Exception e)
            {
                // On failure the error is logged and the unconverted value is returned in its
                // original unit, so callers cannot tell it apart from a real conversion.
                logger.LogException(e, "Converting UnitType (" + distance.GetUnitAsString() + ") to Feet threw an exception.", LogLevel.Error);
                return distance.Value;
            }
        }

        ///<summary>
        ///    Parses the color value out of this asset property if possible, otherwise null.
        ///</summary>
        public static dvec3? ParseColor(this AssetProperty property)
        {
            return property.ParseDvec3();
        }
    }
}
