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
		/// units included, gives BimInfoUnit.NONE rather than throwing.
		/// </summary>
		public static BimInfoUnit GetBimInfoUnit(this Parameter parameter)
        {
            var forgeTypeId = parameter.GetUnitTypeId();

            // The lookup compares ForgeTypeId keys by the equality ForgeTypeId defines, so a
            // custom unit with a different type id string never matches a built-in entry.
            return UnitTypeIdToBimInfoUnit.Value.TryGetValue(forgeTypeId, out var bimUnit)
                ? bimUnit
                : BimInfoUnit.NONE;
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
                {UnitTypeId.Meters, BimInfoUnit.LENGTH_METERS},
                {UnitTypeId.Decimeters, BimInfoUnit.LENGTH_DECIMETERS},
                {UnitTypeId.Centimeters, BimInfoUnit.LENGTH_CENTIMETERS},
                {UnitTypeId.Millimeters, BimInfoUnit.LENGTH_MILLIMETERS},
                {UnitTypeId.Feet, BimInfoUnit.LENGTH_DECIMAL_FEET},
                {UnitTypeId.FeetFractionalInches, BimInfoUnit.LENGTH_FEET_AND_FRACTIONAL_INCHES},
                {UnitTypeId.FractionalInches, BimInfoUnit.LENGTH_FRACTIONAL_INCHES},
                {UnitTypeId.Inches, BimInfoUnit.LENGTH_DECIMAL_INCHES},

                //Area
                {UnitTypeId.Acres, BimInfoUnit.AREA_ACRES},
                {UnitTypeId.Hectares, BimInfoUnit.AREA_HECTARES},
                {UnitTypeId.SquareFeet, BimInfoUnit.AREA_SQUARE_FEET},
                {UnitTypeId.SquareInches, BimInfoUnit.AREA_SQUARE_INCHES},
                {UnitTypeId.SquareMeters, BimInfoUnit.AREA_SQUARE_METERS},
                {UnitTypeId.SquareCentimeters, BimInfoUnit.AREA_SQUARE_CENTIMETERS},
                {UnitTypeId.SquareMillimeters, BimInfoUnit.AREA_SQUARE_MILLIMETERS},

                //Volume
                {UnitTypeId.CubicYards, BimInfoUnit.VOLUME_CUBIC_YARDS},
                {UnitTypeId.CubicFeet, BimInfoUnit.VOLUME_CUBIC_FEET},
                {UnitTypeId.CubicInches, BimInfoUnit.VOLUME_CUBIC_INCHES},
                {UnitTypeId.CubicMeters, BimInfoUnit.VOLUME_CUBIC_METERS},
                {UnitTypeId.CubicCentimeters, BimInfoUnit.VOLUME_CUBIC_CENTIMETERS},
                {UnitTypeId.CubicMillimeters, BimInfoUnit.VOLUME_CUBIC_MILLIMETERS},
                {UnitTypeId.Liters, BimInfoUnit.VOLUME_LITERS},
                {UnitTypeId.UsGallons, BimInfoUnit.VOLUME_US_GALLONS},

                //Angle
                {UnitTypeId.Radians, BimInfoUnit.ANGLE_RADIANS},
                {UnitTypeId.Gradians, BimInfoUnit.ANGLE_GRADS},
                {UnitTypeId.Degrees, BimInfoUnit.ANGLE_DECIMAL_DEGREES},

                //Mass
                {UnitTypeId.PoundsMass, BimInfoUnit.MASS_POUNDS},
                {UnitTypeId.Tonnes, BimInfoUnit.MASS_TONNES},
                {UnitTypeId.UsTonnesMass, BimInfoUnit.MASS_US_TONNES},
                {UnitTypeId.Kilograms, BimInfoUnit.MASS_KILOGRAMS},

                //Electrical
                {UnitTypeId.Amperes, BimInfoUnit.CURRENT_AMPERES},
                {UnitTypeId.Volts, BimInfoUnit.ELECTRICAL_POTENTIAL_VOLTS},
                {UnitTypeId.Hertz, BimInfoUnit.FREQUENCY_HERTZ},

                //Image
                {UnitTypeId.Lux, BimInfoUnit.ILLUMINANANCE_LUX},
                {UnitTypeId.Lumens, BimInfoUnit.LUMINOUS_FLUX_LUMENS},
                {UnitTypeId.VoltAmperes, BimInfoUnit.APPARENT_POWER_VOLT_AMPERES},
                {UnitTypeId.Currency, BimInfoUnit.CURRENCY},
                {UnitTypeId.LumensPerWatt, BimInfoUnit.EFFICACY_LUMENS_PER_WATT},
                {UnitTypeId.Watts, BimInfoUnit.WATTAGE_WATTS},
                {UnitTypeId.Kelvin, BimInfoUnit.COLOR_TEMPERATURE_KELVIN},
                {UnitTypeId.Candelas, BimInfoUnit.LUMINOUS_INTENSITY_CANDELAS},
                {UnitTypeId.CandelasPerSquareMeter, BimInfoUnit.LUMINANCE_CANDELAS_PER_SQUARE_METER},

                //Slope
                {UnitTypeId.Percentage, BimInfoUnit.SLOPE_PERCENTAGE},

                //Time
                {UnitTypeId.Seconds, BimInfoUnit.TIME_SECONDS},

                //Angular Velocity
                {UnitTypeId.RadiansPerSecond, BimInfoUnit.PULSATION_RADIANS_PER_SECOND},

                //Electrical resistivity
                {UnitTypeId.OhmMeters, BimInfoUnit.ELECTRICAL_RESISTIVITY_OHM_METERS}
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
