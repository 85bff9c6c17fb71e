/*
 * Maps Revit display unit values onto the plugin's own unit types. A lazily built dictionary
 * translates a parameter's DisplayUnitType into a BimInfoUnit and falls back to BimInfoUnit.None
 * for anything it lacks. Separate helpers reinterpret the same DisplayUnitType as a
 * UnitSpecification or render it as text. The dictionary is built once, on the first call to
 * GetBimInfoUnit, and is then shared by every later call.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.Utility;
using Eltador.Cad.Bim;
using System;
using System.Collections.Generic;

namespace Eltador.Revit.Plugin
{
    public static class RevitMultiVersionUnitExtensions
    {
        /// <summary>
        /// Lazy&lt;T&gt; with default settings runs InitializeUnitMapping at most once, even if
        /// several threads read Value at the same moment. It does not run at all if GetBimInfoUnit
        /// is never called.
        /// </summary>
        private static readonly Lazy<Dictionary<DisplayUnitType, BimInfoUnit>> DisplayUnitTypeToBimInfoUnit = new Lazy<Dictionary<DisplayUnitType, BimInfoUnit>>(InitializeUnitMapping);

        private static Dictionary<DisplayUnitType, BimInfoUnit> InitializeUnitMapping()
        {
            // Collection-initializer entries go through Dictionary.Add, so a repeated key would
            // throw ArgumentException the first time the Lazy is read. Some keys are integer casts
            // rather than named enum members, and they are used exactly as written.
            var dict = new Dictionary<DisplayUnitType, BimInfoUnit>
            {
                { DisplayUnitType.DUT_METERS, BimInfoUnit.Meter },
                { (DisplayUnitType)236, BimInfoUnit.Decimeter },
                { DisplayUnitType.DUT_CENTIMETERS, BimInfoUnit.Centimeter },
                { DisplayUnitType.DUT_MILLIMETERS, BimInfoUnit.Millimeter },
                { DisplayUnitType.DUT_DECIMAL_FEET, BimInfoUnit.Foot },
                { DisplayUnitType.DUT_FEET_FRACTIONAL_INCHES, BimInfoUnit.FractionalFeet },
                { DisplayUnitType.DUT_FRACTIONAL_INCHES, BimInfoUnit.FractionalInches },
                { DisplayUnitType.DUT_DECIMAL_INCHES, BimInfoUnit.Inch },
                { DisplayUnitType.DUT_ACRES, BimInfoUnit.Acre },
                { DisplayUnitType.DUT_HECTARES, BimInfoUnit.Hectare },
                { DisplayUnitType.DUT_SQUARE_FEET, BimInfoUnit.SquareFoot },
                { DisplayUnitType.DUT_SQUARE_INCHES, BimInfoUnit.SquareInch },
                { DisplayUnitType.DUT_SQUARE_METERS, BimInfoUnit.SquareMeter },
                { DisplayUnitType.DUT_SQUARE_CENTIMETERS, BimInfoUnit.SquareCentimeter },
                { DisplayUnitType.DUT_SQUARE_MILLIMETERS, BimInfoUnit.SquareMillimeter },
                { DisplayUnitType.DUT_CUBIC_YARDS, BimInfoUnit.CubicYard },
                { DisplayUnitType.DUT_CUBIC_METERS, BimInfoUnit.CubicMeter },
                { DisplayUnitType.DUT_CUBIC_INCHES, BimInfoUnit.CubicInch },
                { DisplayUnitType.DUT_CUBIC_FEET, BimInfoUnit.CubicFoot },
                { DisplayUnitType.DUT_CUBIC_CENTIMETERS, BimInfoUnit.CubicCentimeter },
                { DisplayUnitType.DUT_CUBIC_MILLIMETERS, BimInfoUnit.CubicMillimeter },
                { DisplayUnitType.DUT_LITERS, BimInfoUnit.Liter },
                { DisplayUnitType.DUT_GALLONS_US, BimInfoUnit.Gallon },
                { (DisplayUnitType)214, BimInfoUnit.Radian },
                { (DisplayUnitType)215, BimInfoUnit.Gradian },
                { DisplayUnitType.DUT_DECIMAL_DEGREES, BimInfoUnit.Degree },
                { (DisplayUnitType)191, BimInfoUnit.Minute },
                { (DisplayUnitType)190, BimInfoUnit.Second },
                { (DisplayUnitType)240, BimInfoUnit.Millisecond },
                { (DisplayUnitType)189, BimInfoUnit.Hour },
                { DisplayUnitType.DUT_AMPERES, BimInfoUnit.Ampere },
                { DisplayUnitType.DUT_VOLTS, BimInfoUnit.Volt },
                { DisplayUnitType.DUT_HERTZ, BimInfoUnit.Hertz },
                { DisplayUnitType.DUT_LUX, BimInfoUnit.Lux },
                { DisplayUnitType.DUT_LUMENS, BimInfoUnit.Lumen },
                { DisplayUnitType.DUT_VOLT_AMPERES, BimInfoUnit.VoltAmpere },
                { (DisplayUnitType)175, BimInfoUnit.SlopeDegree },
                { (DisplayUnitType)176, BimInfoUnit.LumenPerWatt },
                { DisplayUnitType.DUT_WATTS, BimInfoUnit.Watt },
                { DisplayUnitType.DUT_KELVIN, BimInfoUnit.Kelvin },
                { DisplayUnitType.DUT_CANDELAS, BimInfoUnit.Candela },
                { DisplayUnitType.DUT_CANDELAS_PER_SQUARE_METER, BimInfoUnit.CandelaPerSquareMeter },
                { DisplayUnitType.DUT_PERCENTAGE, BimInfoUnit.Percent },
                { (DisplayUnitType)218, BimInfoUnit.RevolutionPerSecond },
                { (DisplayUnitType)216, BimInfoUnit.RevolutionPerMinute },
                { (DisplayUnitType)230, BimInfoUnit.Kilowatt },
            };
            return dict;
        }

        public static UnitSpecification GetUnitSpecification(this Parameter parameter)
        {
            // This is a plain numeric cast with no lookup or validation. The result is whichever
            // UnitSpecification value shares the DisplayUnitType's integer, so a value with no
            // match gives an unnamed UnitSpecification.
            return (UnitSpecification)parameter.DisplayUnitType;
        }
        public static UnitSpecification GetUnitSpecification(this AssetPropertyDistance distance)
        {
            // Applies the same numeric reinterpretation as the Parameter overload to an asset
            // distance property.
            return (UnitSpecification)distance.DisplayUnitType;
        }
        public static BimInfoUnit GetBimInfoUnit(this Parameter parameter)
        {
            // Units missing from the table return None rather than throwing; for example,
            // DUT_MILLIMETERS yields Millimeter, while an unlisted unit yields None.
            if(DisplayUnitTypeToBimInfoUnit.Value.TryGetValue(parameter.DisplayUnitType, out var result))
            {
                return result;
            }
            return BimInfoUnit.None;
        }
        public static string GetUnitAsString(this AssetPropertyDistance propDistance)
        {
            // Enum.ToString gives a member name such as "DUT_MILLIMETERS", or the bare number when
            // the value has no named member.
            return propDistance.DisplayUnitType.ToString();
        }

    }
}
