using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Visual;
using Eltador.Cad.Bim;

namespace Eltador.Revit.Plugin
{
    /// <summary>
    /// Extension methods that read the unit of a Revit parameter or asset distance through
    /// ForgeTypeId, the unit identifier used by the Revit API.
    /// </summary>
    public static class RevitMultiVersionUnitExtensions
    {
        #region Public

        /// <summary>
        /// Casts the parameter's unit ForgeTypeId straight to UnitSpecification, so that type must
        /// offer an explicit conversion from ForgeTypeId.
        /// </summary>
        public static UnitSpecification GetUnitSpecification(this Parameter parameter)
        {
            return (UnitSpecification)parameter.GetUnitTypeId();
        }

        /// <summary>
        /// Same cast as for parameters, applied to a distance property of a render appearance
        /// asset.
        /// </summary>
        public static UnitSpecification GetUnitSpecification(this AssetPropertyDistance distance)
        {
            return (UnitSpecification) distance.GetUnitTypeId();
        }

		/// <summary>
		/// Maps the parameter's unit to a BimInfoUnit; any unit not in the table, custom project
		/// units included, gives BimInfoUnit.Undefined rather than throwing.
		/// </summary>
		public static BimInfoUnit GetBimInfoUnit(this Parameter parameter)
        {
            var forgeTypeId = parameter.GetUnitTypeId();

            // The lookup compares ForgeTypeId keys by the equality ForgeTypeId defines, so a
            // custom unit with a different type id string never matches a built-in entry.
            return UnitTypeIdToBimInfoUnit.Value.TryGetValue(forgeTypeId, out var bimUnit)
                ? bimUnit
                : BimInfoUnit.Undefined;
        }

        /// <summary>
        /// Returns the raw type id string of the unit, which keeps custom units that the
        /// BimInfoUnit table cannot name.
        /// </summary>
        public static string GetUnitAsString(this AssetPropertyDistance propDistance)
        {
            return propDistance.GetUnitTypeId().TypeId;
        }

        #endregion

        #region private

        /// <summary>
        ///     Revit allows for unit customization of the project units. This means that a user can save a new
        ///     ForgeTypeId (e.g. m, ft, m/s ...) to "project units", based on an existing "specification type".
        ///     This is saved in the RVT project file and is not part of the list of GetValidUnitTypeIds().
        ///     For example:
        ///     Created a custom unit that holds inches in whole numbers e.g. 73 in instead of 6'1".
        ///     The name will be:
        ///     autodesk.unit.unit:inches-1.0.1
        ///     And its specification type is:
        ///     autodesk.spec:spec.length-2.0.0
        /// </summary>
        private static Dictionary<ForgeTypeId, BimInfoUnit> InitializeUnitMapping()
        {
            // Each ForgeTypeId may appear only once; a duplicate key makes the Dictionary
            // initializer throw on first use of the lazy table.
            var unitTypeIdToBimInfoUnit = new Dictionary<ForgeTypeId, BimInfoUnit>
            {
                //Length 
                {UnitTypeId.Meters, BimInfoUnit.METER},
                {UnitTypeId.Decimeters, BimInfoUnit.DECIMETER},
                {UnitTypeId.Centimeters, BimInfoUnit.CENTIMETER},
                {UnitTypeId.Millimeters, BimInfoUnit.MILLIMETER},
                {UnitTypeId.Feet, BimInfoUnit.FOOT},
                {UnitTypeId.FeetFractionalInches, BimInfoUnit.FOOT_INCH_FRACTIONAL},
                {UnitTypeId.FractionalInches, BimInfoUnit.INCH_FRACTIONAL},
                {UnitTypeId.Inches, BimInfoUnit.INCH},

                //Area
                {UnitTypeId.Acres, BimInfoUnit.ACRE},
                {UnitTypeId.Hectares, BimInfoUnit.HECTARE},
                {UnitTypeId.SquareFeet, BimInfoUnit.SQ_FOOT},
                {UnitTypeId.SquareInches, BimInfoUnit.SQ_INCH},
                {UnitTypeId.SquareMeters, BimInfoUnit.SQ_METER},
                {UnitTypeId.SquareCentimeters, BimInfoUnit.SQ_CENTIMETER},
                {UnitTypeId.SquareMillimeters, BimInfoUnit.SQ_MILLIMETER},

                //Volume
                {UnitTypeId.CubicYards, BimInfoUnit.CUBIC_YARD},
                {UnitTypeId.CubicFeet, BimInfoUnit.CUBIC_FOOT},
                {UnitTypeId.CubicInches, BimInfoUnit.CUBIC_INCH},
                {UnitTypeId.CubicMeters, BimInfoUnit.CUBIC_METER},
                {UnitTypeId.CubicCentimeters, BimInfoUnit.CUBIC_CENTIMETER},
                {UnitTypeId.CubicMillimeters, BimInfoUnit.CUBIC_MILLIMETER},
                {UnitTypeId.Liters, BimInfoUnit.LITER},
                {UnitTypeId.UsGallons, BimInfoUnit.US_LIQUID_GALLON},

                //Angle
                {UnitTypeId.Radians, BimInfoUnit.RADIAN},
                {UnitTypeId.Gradians, BimInfoUnit.GRADIAN},
                {UnitTypeId.Degrees, BimInfoUnit.DEGREE_ANGULAR},

                //Mass
                {UnitTypeId.PoundsMass, BimInfoUnit.aEC_UNITS_POUND_MASS},
                {UnitTypeId.Tonnes, BimInfoUnit.aEC_UNITS_TONNE},
                {UnitTypeId.UsTonnesMass, BimInfoUnit.aEC_UNITS_US_TONNE},
                {UnitTypeId.Kilograms, BimInfoUnit.aEC_UNITS_KILOGRAM},

                //Electrical
                {UnitTypeId.Amperes, BimInfoUnit.aEC_UNITS_AMPERE},
                {UnitTypeId.Volts, BimInfoUnit.aEC_UNITS_VOLT},
                {UnitTypeId.Hertz, BimInfoUnit.aEC_UNITS_HERTZ},

                //Image
                {UnitTypeId.Lux, BimInfoUnit.aEC_UNITS_LUX},
                {UnitTypeId.Lumens, BimInfoUnit.aEC_UNITS_LUMEN},
                {UnitTypeId.VoltAmperes, BimInfoUnit.aEC_UNITS_VOLT_AMPERE},
                {UnitTypeId.Currency, BimInfoUnit.aEC_UNITS_CURRENCY},
                {UnitTypeId.LumensPerWatt, BimInfoUnit.aEC_UNITS_LUMENS_PER_WATT},
                {UnitTypeId.Watts, BimInfoUnit.aEC_UNITS_WATT},
                {UnitTypeId.Kelvin, BimInfoUnit.aEC_UNITS_KELVIN},
                {UnitTypeId.Candelas, BimInfoUnit.aEC_UNITS_CANDELA},
                {UnitTypeId.CandelasPerSquareMeter, BimInfoUnit.aEC_UNITS_CANDELA_PER_SQUARE_METER},

                //Slope
                {UnitTypeId.Percentage, BimInfoUnit.aEC_UNITS_PERCENT},

                //Time
                {UnitTypeId.Seconds, BimInfoUnit.SECOND},

                //Angular Velocity
                {UnitTypeId.RadiansPerSecond, BimInfoUnit.RADIAN_PER_SECOND},

                //Electrical resistivity
                {UnitTypeId.OhmMeters, BimInfoUnit.OHM_METER}
            };

            return unitTypeIdToBimInfoUnit;
        }

        /// <summary>
        /// Built on first access and then shared; Lazy's default mode makes the build thread-safe,
        /// and an exception thrown during the build is cached and rethrown on every later access.
        /// </summary>
        private static readonly Lazy<Dictionary<ForgeTypeId, BimInfoUnit>> UnitTypeIdToBimInfoUnit =
            new Lazy<Dictionary<ForgeTypeId, BimInfoUnit>>(InitializeUnitMapping);

        #endregion
    }
}
