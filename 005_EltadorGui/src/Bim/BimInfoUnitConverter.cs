using Eltador.Cad.Bim;

namespace Eltador.Gui.Bim
{
    /// <summary>
    /// Maps each BimInfoUnit value to the short symbol shown beside a property value in the
    /// interface. It keeps no state and does no conversion of magnitudes, so the number shown next
    /// to the symbol must already be in the unit passed in.
    /// </summary>
    public static class BimInfoUnitConverter
    {
        /// <summary>
        /// Returns the display symbol for the unit, or null when the unit has no case below.
        /// Callers must treat null as "show no unit text", not as an empty string. Several distinct
        /// enum members return the same symbol, so the result cannot be mapped back to a unique
        /// unit.
        /// </summary>
        public static string ConvertToDisplayUnit(BimInfoUnit unit)
        {
            // The switch is on the enum value alone, so a value not named in any case, including
            // an out-of-range integer cast to the enum, falls through to the default. New enum
            // members must be given their own case here or they will show no symbol.
            switch (unit)
            {
                case BimInfoUnit.Millimeters:
                    return "mm";
                case BimInfoUnit.Feet:
                case BimInfoUnit.Foot:
                    // Feet are shown with the prime mark U+2032, not an ASCII apostrophe, so the
                    // symbol sits directly against the number, as in 12′. Every foot variant below
                    // returns this same character, so they must stay in step if the mark is ever
                    // changed.
                    return "′";
                case BimInfoUnit.Meters:
                case BimInfoUnit.Meter_International:
                    return "m";
                case BimInfoUnit.Inches:
                case BimInfoUnit.Inch:
                    // Inches use the double prime U+2033, not an ASCII quote. The $ prefix has no
                    // placeholders, so the result is the same as the plain literal used by
                    // Inch_US_Arch. Every inch variant must keep returning this same character.
                    return $"″";
                case BimInfoUnit.DecimeterCentimeterTenthsMeter:
                    return "dm";
                case BimInfoUnit.CentimeterMillimeterTenthsMeter:
                    return "cm";
                case BimInfoUnit.SquareMeters:
                    return "m²";
                case BimInfoUnit.SquareFeetOrFoot:
                    // Square feet are shown as "SF" rather than a superscript form, in contrast to
                    // the metric and square-inch areas. SquareFootPerTon and CFMPerSquareFoot
                    // reuse this abbreviation, so a change here affects only this unit unless
                    // those are edited too.
                    return "SF";
                case BimInfoUnit.SquareInchesOrInch:
                    return "in²";
                case BimInfoUnit.SquareCentimeters:
                    return "cm²";
                case BimInfoUnit.SquareMillimeters:
                    return "mm²";
                case BimInfoUnit.Acre:
                    return "acres";
                case BimInfoUnit.Hectare:
                    return "hectares";
                case BimInfoUnit.CubicMeters:
                    return "m³";
                case BimInfoUnit.CubicFeet:
                    // Cubic feet use "CF" and cubic yards use "CY". CFMPerCubicFoot below builds
                    // on "CF", so the two forms should be kept alike.
                    return "CF";
                case BimInfoUnit.CubicYard:
                    return "CY";
                case BimInfoUnit.CubicInches:
                    return "in³";
                case BimInfoUnit.CubicCentimeters:
                    return "cm³";
                case BimInfoUnit.CubicMilimiters:
                    return "mm³";
                case BimInfoUnit.Liter:
                    return "L";
                case BimInfoUnit.US_Gallon:
                    return "gal";
                case BimInfoUnit.Degrees:
                case BimInfoUnit.Degree:
                case BimInfoUnit.Degree_USArch:
                    // Three separate enum members share the degree sign. Compound
                    // rotational-stiffness symbols further down append "/°" with this same
                    // character.
                    return "°";
                case BimInfoUnit.Radian:
                    return "rad";
                case BimInfoUnit.Grade:
                    return "grad";
                case BimInfoUnit.CostDollar:
                    // "¤" is the generic currency sign. It is returned whatever the member name
                    // implies, so no specific currency symbol is ever shown for this unit.
                    return "¤";
                case BimInfoUnit.KilogramPerCubicMeter:
                    return "kg/m³";
                case BimInfoUnit.PoundPerCubicFoot:
                    return "lb/ft³";
                case BimInfoUnit.Seconds:
                    return "s";
                case BimInfoUnit.Milliseconds:
                    return "ms";
                case BimInfoUnit.Minute:
                    return "min";
                case BimInfoUnit.Hour:
                    return "h";
                case BimInfoUnit.KilometerPerHour:
                    return "km/h";
                case BimInfoUnit.MilesPerHour:
                    return "mph";
                case BimInfoUnit.MeterPerSecond:
                    return "m/s";
                case BimInfoUnit.Kilonewtons:
                    return "kN";
                case BimInfoUnit.Kips:
                    return "kip";
                case BimInfoUnit.KilonewtonsPerMeter:
                    return "kN/m";
                case BimInfoUnit.KipsPerFoot:
                    return "kip/ft";
                case BimInfoUnit.KilonewtonsPerSquareMeter:
                    return "kN/m²";
                case BimInfoUnit.KipsPerSquareFoot:
                    return "ksf";
                case BimInfoUnit.KilonewtonMeters:
                    return "kN-m";
                case BimInfoUnit.KipFeet:
                    return "kip-ft";
                case BimInfoUnit.KilonewtonMetersPerMeter:
                    return "kN-m/m";
                case BimInfoUnit.KipFeetPerFoot:
                    return "kip-ft/ft";
                case BimInfoUnit.Megapascals:
                    return "MPa";
                case BimInfoUnit.KipsPerSquareInch:
                    return "ksi";
                case BimInfoUnit.KilonewtonsPerCubicMeter:
                    return "kN/m³";
                case BimInfoUnit.PoundsPerCubicFoot:
                    // Pound-per-cubic-foot text here matches PoundPerCubicFoot and
                    // PoundPerCubicFoot_2. All three members therefore render identically.
                    return "lb/ft³";
                case BimInfoUnit.Kilonewton:
                    // Kilonewton repeats the symbol of Kilonewtons. The enum carries both members,
                    // and each must keep a case so that neither falls to null.
                    return "kN";
                case BimInfoUnit.PoundsForce:
                    return "lbf";
                case BimInfoUnit.Kilogram:
                    return "kg";
                case BimInfoUnit.PoundsMass:
                    return "lbm";
                case BimInfoUnit.Tonne:
                    return "t";
                case BimInfoUnit.Tons:
                    return "Tons";
                case BimInfoUnit.KilogramPerSquareMeter:
                    return "kg/m²";
                case BimInfoUnit.PoundPerSquareFoot:
                    return "lb/ft²";
                case BimInfoUnit.PerCelsius:
                    return "1/°C";
                case BimInfoUnit.PerFahrenheit:
                    return "1/°F";
                case BimInfoUnit.KilonewtonsPerMeterPerMeter:
                    // The per-meter-per-meter unit reduces dimensionally, so its symbol matches
                    // KilonewtonsPerMeter. The two can only be told apart by the enum value, not
                    // by the text.
                    return "kN/m";
                case BimInfoUnit.KipsPerInchPerInch:
                    return "kip/in";
                case BimInfoUnit.KilonewtonsPerMeterPerSquareMeter:
                    // Same reduction as above, showing the symbol of KilonewtonsPerSquareMeter.
                    return "kN/m²";
                case BimInfoUnit.KipsPerSquarePerFoot:
                    return "kip/ft²";
                case BimInfoUnit.KilonewtonsPerMeterPerCubicMeter:
                    // Same reduction as above, showing the symbol of KilonewtonsPerCubicMeter.
                    return "kN/m³";
                case BimInfoUnit.KipsPerFootPerCubicFoot:
                    return "kip/ft³";
                case BimInfoUnit.KilonewtonMeterPerDegrees:
                    return "kN-m/°";
                case BimInfoUnit.KipFeetPerDegrees:
                    return "kip-ft/°";
                case BimInfoUnit.KilonewtonMeterPerDegreesPerMeter:
                    return "kN-m/°/m";
                case BimInfoUnit.KipFeetPerDegreesPerFoot:
                    return "kip-ft/°/ft";
                case BimInfoUnit.CentimeterMeter:
                    // This member's symbol is "cm", the same as the plain centimeter cases.
                    return "cm";
                case BimInfoUnit.InchFoot:
                    return $"″";
                case BimInfoUnit.MeterMeter:
                    return "m";
                case BimInfoUnit.Milliradians:
                    // Milliradians return "rad", the same text as Radian, so values in the two
                    // units carry the same suffix.
                    return "rad";
                case BimInfoUnit.Milliseconds_US_Arch:
                    // This member returns "s", the same text as Seconds, while Milliseconds
                    // returns "ms".
                    return "s";
                case BimInfoUnit.Hertz:
                    return "Hz";
                case BimInfoUnit.RadiansPerSecond:
                    return "rad/s";
                case BimInfoUnit.MetersPerSecond:
                    return "m/s";
                case BimInfoUnit.FeetPerSecond:
                    return "ft/s";
                case BimInfoUnit.MetersPerSquareSecond:
                    return "m/s²";
                case BimInfoUnit.FeetPerSquareSecond:
                    return "ft/s²";
                case BimInfoUnit.KilojoulesEnergy:
                    return "kJ";
                case BimInfoUnit.PoundFeet:
                    return "lb-ft";
                case BimInfoUnit.CubicCentimeter:
                    return "cm³";
                case BimInfoUnit.CubicInch:
                    return "in³";
                case BimInfoUnit.CubicMeter:
                    return "m³";
                case BimInfoUnit.Millimeter:
                    return "mm";
                case BimInfoUnit.Foot_US_Arch:
                    return "′";
                case BimInfoUnit.Meter_Metric_Arch:
                    return "m";
                case BimInfoUnit.SquareCentimeter:
                    return "cm²";
                case BimInfoUnit.SquareInch:
                    return "in²";
                case BimInfoUnit.SquareMeter:
                    return "m²";
                case BimInfoUnit.CentimeterPerMeter:
                    // These three per-length members return squared numerators, as in cm²/m for
                    // CentimeterPerMeter, rather than a plain length ratio.
                    return "cm²/m";
                case BimInfoUnit.InchPerFoot:
                    return "in²/ft";
                case BimInfoUnit.MeterPerMeter:
                    return "m²/m";
                case BimInfoUnit.Millimeters_International:
                    return "mm";
                case BimInfoUnit.Foot_International:
                    return "′";
                case BimInfoUnit.Meter_International_2:
                    return "m";
                case BimInfoUnit.Millimeters_Metric_Arch:
                    return "mm";
                case BimInfoUnit.Foot_Metric_Arch:
                    return "′";
                case BimInfoUnit.Meter_Metric_Arch_2:
                    return "m";
                case BimInfoUnit.Millimeters_US_Arch:
                    return "mm";
                case BimInfoUnit.Inch_US_Arch:
                    return "″";
                case BimInfoUnit.Meter_US_Arch:
                    return "m";
                case BimInfoUnit.Millimeters_USArch_FractionalInches:
                    return "mm";
                case BimInfoUnit.Inch_USArch_FractionalInches:
                    return "″";
                case BimInfoUnit.Meter_USArch_FractionalInches:
                    return "m";
                case BimInfoUnit.Centimeters:
                    return "cm";
                case BimInfoUnit.Foot_International_2:
                    return "′";
                case BimInfoUnit.Meter_International_3:
                    return "m";
                case BimInfoUnit.Centimeter:
                    return "cm";
                case BimInfoUnit.Inch_US_Arch_2:
                    return "″";
                case BimInfoUnit.Meter_US_Arch_2:
                    return "m";
                case BimInfoUnit.SquareCentimeter_US_Arch:
                    return "cm²";
                case BimInfoUnit.SquareInch_US_Arch:
                    return "in²";
                case BimInfoUnit.SquareMeter_US_Arch:
                    return "m²";
                case BimInfoUnit.CubicCentimeter_US_Arch:
                    return "cm³";
                case BimInfoUnit.CubicInch_US_Arch:
                    return "in³";
                case BimInfoUnit.CubicMeter_US_Arch:
                    return "m³";
                case BimInfoUnit.QuarticCentimeter_US_Arch:
                    return "cm⁴";
                case BimInfoUnit.QuarticInch:
                    return "in⁴";
                case BimInfoUnit.QuarticMeter:
                    return "m⁴";
                case BimInfoUnit.SexticCentimeter_US_Arch:
                    return "cm⁶";
                case BimInfoUnit.SexticInch:
                    return "in⁶";
                case BimInfoUnit.SexticMeter:
                    return "m⁶";
                case BimInfoUnit.KilogramPerMeter:
                    return "kg/m";
                case BimInfoUnit.PoundPerFoot:
                    return "lb/ft";
                case BimInfoUnit.KilogramForcePerMeter:
                    return "kgf/m";
                case BimInfoUnit.PoundForcePerFoot:
                    return "lbf/ft";
                case BimInfoUnit.SquareMeterPerMeter:
                    return "m²/m";
                case BimInfoUnit.SquareFootPerFoot:
                    return "ft²/ft";
                case BimInfoUnit.KilogramPerCubicMeter_2:
                    return "kg/m³";
                case BimInfoUnit.PoundPerCubicFoot_2:
                    return "lb/ft³";
                case BimInfoUnit.PascalsPerMeter:
                    return "Pa/m";
                case BimInfoUnit.UsArchInchesOfWaterPer100Feet:
                    return "in-wg/100ft";
                case BimInfoUnit.Watts:
                    return "W";
                case BimInfoUnit.BritishThermalUnitsPerHour:
                    return "Btu/h";
                case BimInfoUnit.WattsPerSquareMeter:
                    return "W/m²";
                case BimInfoUnit.WattsPerSquareFoot:
                    return "W/ft²";
                case BimInfoUnit.Pascals:
                    return "Pa";
                case BimInfoUnit.InchesOfWater:
                    return "in-wg";
                case BimInfoUnit.Celsius:
                    return "°C";
                case BimInfoUnit.Fahrenheit:
                    return "°F";
                case BimInfoUnit.FeetPerMinute:
                    // Airflow and velocity use the uppercase trade abbreviations FPM and CFM,
                    // rather than ft/min or ft³/min.
                    return "FPM";
                case BimInfoUnit.LitersPerSeconds:
                    return "L/s";
                case BimInfoUnit.CubicFeetPerMinute:
                    return "CFM";
                case BimInfoUnit.CubicMetersPerSecond:
                    return "m³/s";
                case BimInfoUnit.Millimeters_US_Arch_2:
                    return "mm";
                case BimInfoUnit.Inch_US_Arch_3:
                    return "″";
                case BimInfoUnit.Meter_US_Arch_3:
                    return "m";
                case BimInfoUnit.SquareMillimeter_US_Arch:
                    return "mm²";
                case BimInfoUnit.SquareInch_US_Arch_2:
                    return "in²";
                case BimInfoUnit.SquareMeter_US_Arch_2:
                    return "m²";
                case BimInfoUnit.Watt_2:
                    return "W";
                case BimInfoUnit.BritishThermalUnitPerHour:
                    return "Btu/h";
                case BimInfoUnit.Millimeters_US_Arch_3:
                    return "mm";
                case BimInfoUnit.Foot_US_Arch_2:
                    return "′";
                case BimInfoUnit.Meter_US_Arch_4:
                    return "m";
                case BimInfoUnit.PascalsSeconds:
                    return "Pa-s";
                case BimInfoUnit.Centipoises:
                    return "cP";
                case BimInfoUnit.LitersPerSecondPerMeterSquared:
                    // The middle dot U+00B7 is used as the multiplication sign inside compound
                    // symbols, as in L/(s·m²). Any new compound symbol should use the same
                    // character so the units read alike.
                    return "L/(s·m²)";
                case BimInfoUnit.CFMPerSquareFoot:
                    return "CFM/SF";
                case BimInfoUnit.Watts_US_Arch:
                    return "W";
                case BimInfoUnit.BritishThermalUnitPerHour_US_Arch:
                    return "Btu/h";
                case BimInfoUnit.Watts_US_Arch_2:
                    return "W";
                case BimInfoUnit.BritishThermalUnitPerHour_US_Arch_2:
                    return "Btu/h";
                case BimInfoUnit.WattsPerSquareMeter_US_Arch:
                    return "W/m²";
                case BimInfoUnit.BritishThermalUnitPerHourSquareFoot_US_Arch:
                    return "Btu/(h·ft²)";
                case BimInfoUnit.WattsPerSquareMeter_US_Arch_2:
                    return "W/m²";
                case BimInfoUnit.BritishThermalUnitPerHourSquareFoot_US_Arch_2:
                    return "Btu/(h·ft²)";
                case BimInfoUnit.WattsPerCubicMeter:
                    return "W/m³";
                case BimInfoUnit.BritishThermalUnitPerHourCubicFoot_US_Arch:
                    // These two symbols have no slash between "Btu" and the bracket, unlike the
                    // "Btu/(h·ft²)" forms above, and both members return the identical text.
                    return "Btu(h·ft³)";
                case BimInfoUnit.WattsPerCubicMeter_US_Arch:
                    return "W/m³";
                case BimInfoUnit.BritishThermalUnitPerHourCubicFoot_US_Arch_2:
                    return "Btu(h·ft³)";
                case BimInfoUnit.LitersPerSecondPerCubicMeter:
                    return "L/(s·m³)";
                case BimInfoUnit.CFMPerCubicFoot:
                    return "CFM/CF";
                case BimInfoUnit.LitersPerSecondPerKilowatt:
                    return "L/(s·kW)";
                case BimInfoUnit.CFMPerTon:
                    return "CFM/ton";
                case BimInfoUnit.SquareMeterPerKilowatt:
                    return "m²/kW";
                case BimInfoUnit.SquareFootPerTon:
                    return "SF/ton";
                case BimInfoUnit.SquareMeterPerKilowatt_US_Arch:
                    return "m²/kW";
                case BimInfoUnit.SquareFootPerThousendBritishThermalUnitsPerHour:
                    // "MBh" is used here for thousands of Btu per hour, so the symbol reads
                    // SF/MBh.
                    return "SF/MBh";
                case BimInfoUnit.Percents:
                    return "%";
                case BimInfoUnit.InchesPerFoot:
                    // Slope is shown as a rise over a fixed 12-inch run. For example, a value of 3
                    // reads as 3″ / 12″. Both marks are the double prime used for the other inch
                    // cases.
                    return "″ / 12″";
                case BimInfoUnit.Percents_USArch:
                    return "%";
                case BimInfoUnit.Millimeters_USArch:
                    return "mm";
                case BimInfoUnit.Inches_USArch:
                    return $"″";
                case BimInfoUnit.Meter:
                    return "m";
                case BimInfoUnit.Millimeter_USArch:
                    return "mm";
                case BimInfoUnit.Inch_USArch:
                    return $"″";
                case BimInfoUnit.Meter_USArch:
                    return "m";
                case BimInfoUnit.Amperes:
                    return "A";
                case BimInfoUnit.Volts:
                    return "V";
                case BimInfoUnit.Luxes:
                    return "lx";
                case BimInfoUnit.CandelasPerSquareMeter:
                    return "cd/m²";
                case BimInfoUnit.Lumens:
                    return "lm";
                case BimInfoUnit.Candelas:
                    return "cd";
                case BimInfoUnit.LightLumensPerWatt:
                    return "lm/W";
                case BimInfoUnit.ElectricalWatts:
                    return "W";
                case BimInfoUnit.Kelvin:
                    return "K";
                case BimInfoUnit.VoltAmperes:
                    return "VA";
                case BimInfoUnit.OhmMeters:
                    return "ohm·m";
                case BimInfoUnit.Millimeter_2:
                    return "mm";
                case BimInfoUnit.Inch_2:
                    return $"″";
                case BimInfoUnit.Meter_2:
                    return "m";
                case BimInfoUnit.Millimeters_3:
                    return "mm";
                case BimInfoUnit.Inch_3:
                    // The numbered length variants from here down repeat the mm, ″ and m symbols.
                    // Each enum member needs its own case because the switch matches on exact
                    // values.
                    return $"″";
                case BimInfoUnit.Meter_3:
                    return "m";
                case BimInfoUnit.Millimeters_4:
                    return "mm";
                case BimInfoUnit.Inch_4:
                    return $"″";
                case BimInfoUnit.Meter_4:
                    return "m";
                case BimInfoUnit.Percents_3:
                    return "%";
                case BimInfoUnit.LitersPerSecond:
                    return "L/s";
                case BimInfoUnit.GallonPerMinute:
                    return "GPM";
                case BimInfoUnit.CubicMeterPerSecond:
                    return "m³/s";
                case BimInfoUnit.FeetPerFoot:
                    // Returns "FT/100ft", a run fixed at 100 feet, with FT in uppercase and ft in
                    // lowercase.
                    return "FT/100ft";
                case BimInfoUnit.PSI:
                    return "psi";
                case BimInfoUnit.Pascals_Second:
                    return "Pa-s";
                case BimInfoUnit.Centipoises_2:
                    return "cP";
                case BimInfoUnit.Millimeters_USArchAnd_US_Arch:
                    return "mm";
                case BimInfoUnit.Inches_USArchAnd_US_Arch:
                    return $"″";
                case BimInfoUnit.Meters_USArchAnd_US_Arch:
                    return "m";
                case BimInfoUnit.Millimeters_US_ArchAnd_US_Arch_As_Fractional:
                    return "mm";
                case BimInfoUnit.Inch_US_ArchAnd_US_Arch_As_Fractional:
                    return $"″";
                case BimInfoUnit.Meter_US_ArchAnd_US_Arch_As_Fractional:
                    return "m";
                case BimInfoUnit.Millimeters_US_Arch_4:
                    return "mm";
                case BimInfoUnit.Inch_US_Arch_4:
                    return $"″";
                case BimInfoUnit.Meter_US_Arch_5:
                    return "m";
                case BimInfoUnit.Joules:
                    return "J";
                case BimInfoUnit.BritishThermalUnit_US_Arch:
                    return "Btu";
                case BimInfoUnit.WattPerSquareMeterKelvin:
                    return "W/(m²·K)";
                case BimInfoUnit.BritishThermalUnitPerHourSquareFootFahrenheit_US_Arch:
                    // The US thermal symbols from here on spell BTU in capitals, while earlier
                    // cases use "Btu". Screens that list both families will therefore show both
                    // spellings.
                    return "BTU/(h·ft²·°F)";
                case BimInfoUnit.SquareMeterKelvinPerWatt:
                    return "(m²·K)/W";
                case BimInfoUnit.HourSquareFootFahrenheitPerBritishThermalUnit_US_Arch:
                    return "(h·ft²·°F)/BTU";
                case BimInfoUnit.KilojoulesPerKelvin:
                    return "kJ/K";
                case BimInfoUnit.BritishThermalUnitPerFahrenheit_US_Arch:
                    return "BTU/°F";
                case BimInfoUnit.WattPerMeterKelvin:
                    return "W/(m·K)";
                case BimInfoUnit.BritishThermalUnitPerHourFootFahrenheit_US_Arch:
                    return "BTU/(h·ft·°F)";
                case BimInfoUnit.JoulePerGramDegreeCelsius:
                    return "J/(g·°C)";
                case BimInfoUnit.BritishThermalUnitPerPoundFahrenheit_US_Arch:
                    return "BTU/(lb·°F)";
                case BimInfoUnit.JoulePerGram:
                    return "J/g";
                case BimInfoUnit.BritishThermalUnitPerPound_US_Arch:
                    return "BTU/lb";
                case BimInfoUnit.NgpermegapascalsseconcdsquaremeterClassic_Property:
                    // Vapour permeance units keep their full compound form, with the middle dot
                    // between factors: ng/(Pa·s·m²) metric and gr/(h·ft²·inHg) imperial.
                    return "ng/(Pa·s·m²)";
                case BimInfoUnit.GrainspersquarefootperhourperinchofmercuryClassic_Property:
                    return "gr/(h·ft²·inHg)";
                // Units with no symbol, and any members added to the enum without a case here,
                // land in this default and produce null, not an exception.
                default:
                    return null;
            }
        }
    }
}
