/*
 * Converts Revit asset property nodes into nullable C# and GlmSharp values. Each method tries the
 * node types it accepts with an `as` cast and returns null when none matches. Length values go
 * through ConvertToDisplayFloat, which scales them by the node's display unit;
 * ParameterTreeExtensions.ReadFloatValue also calls it.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using GlmSharp;

namespace MaterialConversion {

    public static class ColorReader {

        public static T? ToNullableEnum<T>(this AssetProperty property) where T : struct, Enum {

            IntValueNode property1 = property as IntValueNode;

            if (property1 != null) {
                return EnumNode<T>.FromValue(property1.Value);
            }

            // Falls back to IntegerNode, so either integer node type yields the enum.
            IntegerNode integerNode = property as IntegerNode;
            if (integerNode != null) {
                return EnumNode<T>.FromValue(integerNode.Value);
            }

            return null;
        }

        public static int? ToNullableInt(this AssetProperty property) {
            IntValueNode property1 = property as IntValueNode;

            // Only IntValueNode is accepted here, so an IntegerNode returns null, while
            // ToNullableEnum and ToNullableBool accept both.
            if (!(property is IntValueNode)) {
                return null;
            }

            return property1.Value;
        }

        public static bool? ToNullableBool(this AssetProperty property) {
            BoolValueNode property1 = property as BoolValueNode;

            if (property1 != null) {
                return property1.Value;
            }

             // Integer nodes are read as booleans by a nonzero test: 0 gives false, while 1 or -1
             // gives true.
             IntValueNode assetGeneric = property as IntValueNode;
             if (assetGeneric != null) {
                 return assetGeneric.Value != 0;
             }

            IntegerNode b = property as IntegerNode;
            if (b != null) {
                return (b.Value != 0);
            }

            return null;
        }

        public static float? ToNullableFloat(this AssetProperty property) {
            DoubleValueNode property1 = property as DoubleValueNode;
            if (property1 != null) {
                // The double is narrowed to float, so precision beyond about seven significant
                // digits is lost.
                return (float)property1.Value;
            }

            SingleValueNode singleValueNode = property as SingleValueNode;
            if (singleValueNode != null) {
                return singleValueNode.Value;
            }

            return null;
        }

        public static float? ToNullableLengthFloat(this AssetProperty property) {
            LengthValueNode lengthValueNode = property as LengthValueNode;

            if (lengthValueNode != null) {
                // A length is scaled by its display unit rather than returned as stored.
                return ConvertToDisplayFloat(lengthValueNode);
            }

            return null;
        }

        public static string ToStringOrNull(this AssetProperty property) {
            StringAssetValue assetString = property as StringAssetValue;

            if (assetString != null) {
                return assetString.Value;

            }

            return null;
        }

        public static byte[] ToUnicodeBytes(this AssetProperty property) {
            StringAssetValue stringAssetValue = property as StringAssetValue;
            if (stringAssetValue != null) {
                // Encoding.Unicode yields UTF-16 little-endian with no byte-order mark, two bytes
                // per basic character, so "A" becomes 0x41 0x00.
                return System.Text.Encoding.Unicode.GetBytes(stringAssetValue.Value);
            }

            return null;
        }

        public static vec2? ToNullableVec2(this AssetProperty property) {

            DoubleArrayValueNode doubleArrayValueNode = property as DoubleArrayValueNode;
            if (doubleArrayValueNode != null) {
                 DoubleArray vec2 = doubleArrayValueNode.Value;
                 // Only the first two entries are read, and any further entries are ignored.
                 return new vec2((float) vec2[0] , (float) vec2[1]);
            }

            return null;
        }

        public static vec3? ToNullableVec3(this AssetProperty property) {
            DoubleListNode property1 = property as DoubleListNode;
            IList<double> vec3;
            if (property1 != null) {
                vec3 = property1.Value;
            }
            else
            {
                DoubleCollectionNode doubleCollectionNode = property as DoubleCollectionNode;
                if (doubleCollectionNode != null) {
                    vec3 = doubleCollectionNode.Value;
                } else {
                    return null;
                }
            }
            // Builds a double vector from the first three entries, then the explicit GlmSharp
            // conversion narrows it to a float vec3; any further entries are ignored.
            return (vec3)new dvec3(vec3[0], vec3[1], vec3[2]);
        }

        /// <summary>
        /// Returns the value on the scale that DUT_DECIMAL_FEET already uses, since that case
        /// passes the value unchanged. Metric units go to meters first and then to feet, so 1000
        /// millimeters passes through as 1 meter before the feet conversion. Any unit not tested
        /// falls through and is returned unscaled.
        /// </summary>
        public static float ConvertToDisplayFloat(this LengthValueNode lengthNode) {
            if (lengthNode.DisplayUnitType == DisplayUnitType.DUT_DECIMAL_INCHES) {
                return (float)UnitConverter.InchesToFeet(lengthNode.Value);
            }

            if (lengthNode.DisplayUnitType == DisplayUnitType.DUT_DECIMAL_FEET) {
                return (float)lengthNode.Value;
            }

            if (lengthNode.DisplayUnitType == DisplayUnitType.DUT_MILLIMETERS) {
                return (float)UnitConverter.MetersToFeet(UnitConverter.MillimetersToMeters(lengthNode.Value));
            }

            if (lengthNode.DisplayUnitType == DisplayUnitType.DUT_CENTIMETERS) {
                return (float)UnitConverter.MetersToFeet(UnitConverter.CentimetersToMeters(lengthNode.Value));
            }

            // This unit is matched by its integer code, and its value is sent through
            // DecimetersToMeters before the feet conversion.
            if ((int)lengthNode.DisplayUnitType == 236) {
                return (float)UnitConverter.MetersToFeet(UnitConverter.DecimetersToMeters(lengthNode.Value));
            }

            if (lengthNode.DisplayUnitType == DisplayUnitType.DUT_METERS) {
                return (float)UnitConverter.MetersToFeet(lengthNode.Value);
            }

            return (float) lengthNode.Value;
        }

    }
}
