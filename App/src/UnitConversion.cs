/*
 * Converts a length tagged with a display unit into meters or into feet, choosing the conversion
 * from the unit type carried with the value. The vector helpers scale feet to meters with one
 * fixed factor. Any unit type that no branch matches is returned unchanged, only cast to float.
 */
using Autodesk.Revit.DB;
using GlmSharp;

namespace App
{
    /// <summary>
    /// Converts lengths between display units.
    /// </summary>
    internal class UnitConversion
    {
        /// <summary>
        /// Compared with the integer cast of UnitType, so this unit type is matched by number
        /// rather than by an enum member.
        /// </summary>
        private const int DecimetersUnitType = 236;

        /// <summary>
        /// The result is in meters. Meters, like any unit type no branch names, falls through to
        /// the plain cast at the end.
        /// </summary>
        public static float ToInternalLength(PairNode unitValue)
        {
            if (unitValue.UnitType == DisplayUnitType.DUT_DECIMAL_INCHES)
            {
                return UnitConverter.InchesToMeters(unitValue.Value);
            }

            if (unitValue.UnitType == DisplayUnitType.DUT_DECIMAL_FEET)
            {
                return UnitConverter.FeetToMeters(unitValue.Value);
            }

            if (unitValue.UnitType == DisplayUnitType.DUT_MILLIMETERS)
            {
                return UnitConverter.MillimetersToMeters(unitValue.Value);
            }

            if (unitValue.UnitType == DisplayUnitType.DUT_CENTIMETERS)
            {
                return UnitConverter.CentimetersToMeters(unitValue.Value);
            }

            if ((int)unitValue.UnitType == DecimetersUnitType)
            {
                return UnitConverter.DecimetersToMeters(unitValue.Value);
            }

            return (float)unitValue.Value;
        }

        /// <summary>
        /// The result is in feet. Metric units first go to meters through the Precise converters
        /// and then to feet, while feet and unmatched types pass through unchanged.
        /// </summary>
        public static float FromInternalLength(PairNode unitValue)
        {
            if (unitValue.UnitType == DisplayUnitType.DUT_DECIMAL_INCHES)
            {
                return UnitConverter.InchesToFeet(unitValue.Value);
            }

            if (unitValue.UnitType == DisplayUnitType.DUT_DECIMAL_FEET)
            {
                return (float)unitValue.Value;
            }

            if (unitValue.UnitType == DisplayUnitType.DUT_MILLIMETERS)
            {
                return UnitConverter.MetersToFeet(UnitConverter.MillimetersToMetersPrecise(unitValue.Value));
            }

            if (unitValue.UnitType == DisplayUnitType.DUT_CENTIMETERS)
            {
                return UnitConverter.MetersToFeet(UnitConverter.CentimetersToMetersPrecise(unitValue.Value));
            }

            if ((int)unitValue.UnitType == DecimetersUnitType)
            {
                return UnitConverter.MetersToFeet(UnitConverter.DecimetersToMetersPrecise(unitValue.Value));
            }

            if (unitValue.UnitType == DisplayUnitType.DUT_METERS)
            {
                return UnitConverter.MetersToFeet(unitValue.Value);
            }

            return (float)unitValue.Value;
        }

        /// <summary>
        /// Each component is multiplied by 0.3048, so (10, 0, 0) in feet becomes (3.048, 0, 0) in
        /// meters.
        /// </summary>
        public static vec3 FeetToMeters(vec3 vector)
        {
            return vector * 0.3048f;
        }

        /// <summary>
        /// Uses the same 0.3048 factor as the vec3 overload, applied to a Revit XYZ.
        /// </summary>
        public static XYZ FeetToMeters(XYZ point)
        {
            return point * 0.3048f;
        }
    }
}
